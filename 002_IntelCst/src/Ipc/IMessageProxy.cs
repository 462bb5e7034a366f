/*
 * Sends a BaseMessage asynchronously and offers a separate synchronous connection check.
 */
using System.Threading.Tasks;

namespace Intel.Cst.Ipc
{
    internal interface IMessageProxy
    {
        Task SendMessageAsync(BaseMessage theMessage);
        void CheckConnection();
    }
}
