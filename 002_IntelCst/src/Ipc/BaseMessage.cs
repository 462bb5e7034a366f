namespace Intel.Cst.Ipc
{
    /// <summary>
    /// This is the header file for the BaseMessage.cs class, which is abstract
    /// and serves as a base class for all messages that make requests
    /// to and receive replies from another client or service.
    ///
    /// The class has just one constructor to initialize a blank instance
    /// </summary>
    internal abstract class BaseMessage
    {
        /// <summary>
        /// Protected, so only derived message types can be created.
        /// </summary>
        protected BaseMessage()
        {
        }
    }
}
