/*
 * A BackgroundService loop that takes one item at a time from IBackgroundTaskQueue and awaits it
 * before taking the next, so items never overlap.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Microsoft.Extensions.Hosting;

namespace Gallerel.Agent.Core.WorkerItems
{
    /// <summary>
    /// Runs the queued work items in turn until the host stops; a failing item is logged and the
    /// next one runs.
    /// </summary>
    public class QueuedHostedService : BackgroundService
    {
        private static readonly ILog _logger = LogManager.GetLogger("Gallerel Monitoring Agent - (QueuedHostedService)");
        private readonly IBackgroundTaskQueue _taskQueue;

        public QueuedHostedService(IBackgroundTaskQueue taskQueue)
        {
            _taskQueue = taskQueue;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                Func<CancellationToken, Task> workItem;
                try
                {
                    workItem = await _taskQueue.DequeueAsync(stoppingToken);
                }
                catch (OperationCanceledException)
                {
                    // Stopping while waiting for an item throws here, which ends the loop quietly.
                    break;
                }

                try
                {
                    // The item receives the host's stopping token. Any exception it throws,
                    // including cancellation, is only logged, and the loop condition then decides
                    // whether to go on.
                    await workItem(stoppingToken);
                }
                catch (Exception exception)
                {
                    _logger.Error($"Queued work item failed. Exception: {exception}");
                }
            }
        }
    }
}
