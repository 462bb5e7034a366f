using System.Threading.Tasks;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Handles the incoming messages of one type that the broker hands on.
    /// </summary>
    internal interface IMessageHandler<T> where T : BaseMessage
    {
        Task HandleMessageAsync(T message);
    }
}
