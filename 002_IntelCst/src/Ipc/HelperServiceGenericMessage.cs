namespace Intel.Cst.Ipc
{
    /// <summary>
    /// This is a header to the HelperServiceGenericMessage.cs class, which is abstract,
    /// inherits from BaseMessage and serves as a base for generic helper service messages.
    ///
    /// The class has a constructor for initialization.
    /// </summary>
    internal abstract class HelperServiceGenericMessage : BaseMessage
    {
        /// <summary>
        /// Protected, so only concrete helper service messages can be created.
        /// </summary>
        protected HelperServiceGenericMessage()
        {
        }
    }
}
