namespace Intel.Cst.Ipc
{
    /// <summary>
    /// This is a header for the HelperServiceRequestResponseMessage.cs class, which inherits from
    /// the RequestResponseBaseMessage class and is marked as abstract. This class has a
    /// default constructor as well as a constructor that takes a request id.
    /// </summary>
    internal abstract class HelperServiceRequestResponseMessage : RequestResponseBaseMessage
    {
        public HelperServiceRequestResponseMessage()
        {
        }

        /// <summary>
        /// Passes the request id to the base message.
        /// </summary>
        public HelperServiceRequestResponseMessage(long requestId) : base(requestId)
        {
        }
    }
}
