using System;

namespace Intel.Cst.Ipc
{
    internal static class MessageHelper
    {
        /// <summary>
        /// This method attempts to check to see if a message from a concrete
        /// subclass is one that in turn inherits or subsequently extends from the
        /// base class
        /// </summary>
        public static bool IsSubclassOrBase(Type baseEvent, Type concreteEvent)
        {
            // IsSubclassOf alone is false for equal types, so the equality check lets an exact
            // type match too.
            return (concreteEvent.IsSubclassOf(baseEvent)) || (baseEvent == concreteEvent);
        }
    }
}
