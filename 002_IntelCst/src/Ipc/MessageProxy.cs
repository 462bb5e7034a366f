using Intel.Cst.Client;
using System.Threading.Tasks;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// The MessageProxy class implements the IMessageProxy interface. This class serves as a medium
    /// that connects clients to the IpcService by forwarding messages to the underlying message transport.
    ///
    /// The class has a constructor that takes the transport, the SendMessageAsync method that relays
    /// outgoing messages and the CheckConnection method that verifies the transport's connection.
    /// </summary>
    internal class MessageProxy<T> : IMessageProxy
    {
        /// <summary>
        /// The proxy holds no state of its own; sending and connection checks come straight from
        /// the transport.
        /// </summary>
        private readonly IMessageTransport<T> messageTransport;

        public MessageProxy(IMessageTransport<T> messageTransport)
        {
            this.messageTransport = messageTransport;
        }

        public Task SendMessageAsync(BaseMessage theMessage)
        {
            return this.messageTransport.SendMessageAsync(theMessage);
        }

        public void CheckConnection()
        {
            this.messageTransport.CheckConnection();
        }
    }
}
