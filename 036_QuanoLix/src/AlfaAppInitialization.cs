using Microsoft.Extensions.Hosting;
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MibeNor.Factories;
using QuanoLix.Logging;

namespace QuanoLix
{
    /// <summary>
    /// Default implementation of IBackgroundTaskQueue.
    /// </summary>
    public class AlfaBackgroundTaskQueue : IBackgroundTaskQueue
    {
        private readonly Channel<Func<CancellationToken, ValueTask>> _queue;

        /// <summary>
        /// Constructor of <see cref="AlfaBackgroundTaskQueue"/>.
        /// </summary>
        /// <param name="capacity">Capacity (count).</param>
        public AlfaBackgroundTaskQueue(int capacity)
        {
            // Capacity should be set based on the expected application load and
            // number of concurrent threads accessing the queue.            
            // BoundedChannelFullMode.Wait will cause calls to WriteAsync() to return a task,
            // which completes only when space became available. This leads to backpressure,
            // in case too many publishers/calls start accumulating.
            var options = new BoundedChannelOptions(capacity)
            {
                FullMode = BoundedChannelFullMode.Wait
            };

            // BoundedChannelOptions rejects a capacity below 1 with ArgumentOutOfRangeException,
            // so the queue always holds at least one item.
            _queue = Channel.CreateBounded<Func<CancellationToken, ValueTask>>(options);
        }

        public async ValueTask QueueBackgroundWorkItemAsync(
            Func<CancellationToken, ValueTask> workItem)
        {
            // Rejected here so a null item fails at the caller rather than later inside the
            // consumer loop.
            if (workItem == null)
            {
                throw new ArgumentNullException(nameof(workItem));
            }

            // No token is passed, so when the channel is full the caller waits until the consumer
            // frees a slot, with no way to cancel.
            await _queue.Writer.WriteAsync(workItem);
        }

        public async ValueTask<Func<CancellationToken, ValueTask>> DequeueAsync(
            CancellationToken cancellationToken)
        {
            // Throws OperationCanceledException if the token is cancelled while the queue is
            // empty.
            Func<CancellationToken, ValueTask> workItem =
                await _queue.Reader.ReadAsync(cancellationToken);

            return workItem;
        }
    }

    /// <summary>
    /// Queued hosted service.
    /// </summary>
    public class AlfaQueuedHostedService : BackgroundService
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Constructor of <see cref="AlfaQueuedHostedService"/>.
        /// </summary>
        public AlfaQueuedHostedService(IBackgroundTaskQueue taskQueue, IBriritorLoggerFactory loggerFactory)
        {
            TaskQueue = taskQueue;
            _logger = loggerFactory.CreateLogger<AlfaQueuedHostedService>(LogSubjects.System);
        }

        /// <summary>
        /// Task queue.
        /// </summary>
        public IBackgroundTaskQueue TaskQueue { get; }

        /// <summary>
        /// Execute.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("Queued Hosted Service is running.");

            await BackgroundProcessing(stoppingToken);
        }

        /// <summary>
        /// Background processing.
        /// </summary>
        private async Task BackgroundProcessing(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // Kept outside the try block, so a cancellation during shutdown ends the loop
                // instead of being logged as a work-item failure.
                var workItem = await TaskQueue.DequeueAsync(stoppingToken);

                try
                {
                    // Items run one at a time, so a slow item holds back everything queued behind
                    // it. A failure is logged and the loop moves on.
                    await workItem(stoppingToken);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error occurred executing {WorkItem}.", nameof(workItem));
                }
            }
        }

        /// <summary>
        /// Stop.
        /// </summary>
        public override async Task StopAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("Queued Hosted Service is stopping.");

            await base.StopAsync(stoppingToken);
        }
    }
}
