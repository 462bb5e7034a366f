using System.Threading;
using System.Threading.Tasks;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Raised with true once the handshake with the service succeeds, and with false when the
    /// connection is lost.
    /// </summary>
    internal delegate void IpcClientConnectionChange(bool status);

    internal interface IClientMessageTransport<T>
    {
        event IpcClientConnectionChange OnIpcConnectionChange;
        string GetServiceSdkVersion();
        Task StartAsync(CancellationToken cancellationToken);
    }
}
