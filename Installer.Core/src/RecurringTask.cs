/*
 * Run starts the loop on the thread pool and returns at once; a null action starts nothing, and
 * the started task isn't returned, so its end goes unobserved.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Installer.Core
{
    public static class RecurringTask
    {
        public static void Run(
            Func<Task> action,
            int repeatSeconds,
            CancellationToken token)
        {
            if (action != null)
                Task.Run(async () => { await RunDelayedAsync(action, repeatSeconds, token); }, token);
        }

        private static async Task RunDelayedAsync(Func<Task> action, int repeatSeconds, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await action();
                }
                catch (Exception) when (!token.IsCancellationRequested)
                {
                    // A failed run does not end the recurrence; the next run tries again.
                }
                // The wait begins after the action completes, so repeatSeconds 60 with a 5-second
                // action spaces runs about 65 seconds apart.
                await Task.Delay(TimeSpan.FromSeconds(repeatSeconds), token);
            }
        }
    }
}
