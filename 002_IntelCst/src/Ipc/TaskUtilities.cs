/*
 * Awaits a task against a timer and returns the task's outcome, or throws if the timer or
 * stoppingToken ends first. Both overloads follow the same steps, and the token cancels only the
 * timer, not the task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Intel.Cst.Ipc
{
    internal static class TaskUtilities
    {
        public static async Task<T> RunWithTimeout<T>(Task<T> task, int timeout, CancellationToken stoppingToken)
        {
            using var cts = new CancellationTokenSource();
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, stoppingToken);
            // A canceled delay also completes WhenAny without throwing, so a shutdown falls
            // through to the code below just like a timeout does.
            if (await Task.WhenAny(task, Task.Delay(timeout, linkedCts.Token)).ConfigureAwait(false) == task)
            {
                // Stops the pending delay's timer once the task has won.
                cts.Cancel();
                return await task.ConfigureAwait(false);
            }
            // A shutdown surfaces as OperationCanceledException, and only otherwise is the result
            // reported as a timeout.
            stoppingToken.ThrowIfCancellationRequested();
            throw new TimeoutException($"Task did not complete within {timeout} ms!");
        }

        public static async Task RunWithTimeout(Task task, int timeout, CancellationToken stoppingToken)
        {
            using var cts = new CancellationTokenSource();
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, stoppingToken);
            if (await Task.WhenAny(task, Task.Delay(timeout, linkedCts.Token)).ConfigureAwait(false) == task)
            {
                cts.Cancel();
                await task.ConfigureAwait(false);
                return;
            }
            stoppingToken.ThrowIfCancellationRequested();
            throw new TimeoutException($"Task did not complete within {timeout} ms!");
        }
    }
}
