/*
 * Races a task against a timer so callers can bound slow asynchronous work, returning the task's
 * result or throwing TimeoutException.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace BLE_Common
{
    public static class TaskExtensions
    {
        public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout)
        {
            using (var timeoutCancellationTokenSource = new CancellationTokenSource())
            {
                // On timeout the original task is not cancelled and keeps running.
                var completedTask = await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token));
                if (completedTask == task)
                {
                    // Stops the pending delay so its timer is released.
                    timeoutCancellationTokenSource.Cancel();
                    return await task;
                    // Very important in order to propagate exceptions
                }
                else
                {
                    throw new TimeoutException("The operation has timed out.");
                }
            }
        }
    }
}
