using System;
using System.Threading;
using System.Threading.Tasks;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Helper class to wait a given number of milliseconds.
    /// </summary>
    internal class DelayHelper : IDelayHelper
    {
        /// <summary>
        /// Cancellation ends the wait early with an OperationCanceledException.
        /// ConfigureAwait(false) lets it resume on any thread.
        /// </summary>
        public async Task Delay(int milliseconds, CancellationToken cancellationToken)
        {
            await Task
                .Delay(milliseconds, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
