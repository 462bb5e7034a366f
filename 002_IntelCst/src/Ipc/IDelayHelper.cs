/*
 * Waits the given milliseconds asynchronously, and can be cancelled through a token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Intel.Cst.Ipc
{
    internal interface IDelayHelper
    {
        Task Delay(int milliseconds, CancellationToken cancellationToken);
    }
}
