using System.Threading;
using System.Threading.Tasks;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Sends a request to the service and waits for the response that carries its request ID.
    /// </summary>
    internal interface IIpcCaller
    {
        ValueTask<UserClientResponseMessage> RemoteCall(UserClientRequestMessage request, CancellationToken token);
    }
}
