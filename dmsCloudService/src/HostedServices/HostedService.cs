using Microsoft.Extensions.Hosting;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace dmsCloudService.HostedServices
{
    /// <summary>
    /// Base for background loops: ExecuteAsync runs until the token passed to it is cancelled.
    /// </summary>
    public abstract class HostedService : IHostedService
    {
        protected readonly TimeSpan errorDelay = new TimeSpan(0, 1, 0);
        private Task executingTask;
        private CancellationTokenSource cts;

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // Create a linked token so we can trigger cancellation outside of this token's cancellation
            cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            // Store the task we're executing
            executingTask = ExecuteAsync(cts.Token);

            // If the task is completed then return it, this will bubble cancellation and failure to the caller
            if (executingTask.IsCompleted)
            {
                // Returning the finished task lets an exception thrown synchronously during start
                // fail host startup.
                return executingTask;
            }

            // Otherwise it's running
            return Task.CompletedTask;
        }

        // Derived classes should override this and execute a long running method until 
        // cancellation is requested
        protected abstract Task ExecuteAsync(CancellationToken cancellationToken);

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            // Stop called without start
            if (executingTask == null)
            {
                return;
            }

            // Signal cancellation to the executing method
            cts.Cancel();

            // Wait until the task completes or the stop token triggers
            await Task.WhenAny(executingTask, Task.Delay(Timeout.Infinite, cancellationToken)).ConfigureAwait(false);

            // Throw if cancellation triggered
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
