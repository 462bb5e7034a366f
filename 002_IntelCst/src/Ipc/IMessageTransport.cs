using System.Threading.Tasks;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Sends messages to the service; CheckConnection throws NoConnectionException when it can't.
    /// </summary>
    internal interface IMessageTransport<T>
    {
        Task SendMessageAsync(BaseMessage theMessage);
        void CheckConnection();
    }
}
