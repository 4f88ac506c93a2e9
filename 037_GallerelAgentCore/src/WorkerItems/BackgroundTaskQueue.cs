/*
 * Passes work items from producers to QueuedHostedService through a channel.
 * QueueBackgroundWorkItem writes to it, and DequeueAsync waits for the next item.
 */
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Gallerel.Agent.Core.WorkerItems
{
    public interface IBackgroundTaskQueue
    {
        void QueueBackgroundWorkItem(Func<CancellationToken, Task> workItem);

        Task<Func<CancellationToken, Task>> DequeueAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Unbounded first-in first-out queue of work items, run one at a time by QueuedHostedService.
    /// </summary>
    public class BackgroundTaskQueue : IBackgroundTaskQueue
    {
        /// <summary>
        /// Unbounded and never completed, so TryWrite always succeeds and its result can be
        /// ignored.
        /// </summary>
        private readonly Channel<Func<CancellationToken, Task>> _queue = Channel.CreateUnbounded<Func<CancellationToken, Task>>();

        public void QueueBackgroundWorkItem(Func<CancellationToken, Task> workItem)
        {
            ArgumentNullException.ThrowIfNull(workItem);
            _queue.Writer.TryWrite(workItem);
        }

        public async Task<Func<CancellationToken, Task>> DequeueAsync(CancellationToken cancellationToken)
        {
            // Waits while the queue is empty; cancelling the token ends the wait with
            // OperationCanceledException.
            return await _queue.Reader.ReadAsync(cancellationToken);
        }
    }
}
