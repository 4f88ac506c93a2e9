/*
 * Queue capped at Limit items that drops the oldest items on overflow. It is backed by a
 * ConcurrentQueue, so reads and appends can come from several threads. After each Enqueue, items
 * are removed from the front until Count is at most Limit. For example, with Limit 3 holding 1, 2,
 * 3, enqueuing 4 leaves 2, 3, 4.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Models.Generic.Queues
{
    public class FixedSizedQueue<T> {

        private readonly ConcurrentQueue<T> q = new ConcurrentQueue<T>();

        public FixedSizedQueue(int limit)
        {
            this.Limit = limit;
        }

        /// <summary>
        /// Changing Limit trims nothing by itself; the new cap takes effect at the next Enqueue. A
        /// Limit of 0 or less empties the queue after every Enqueue.
        /// </summary>
        public int Limit { get; set; }

        public void Enqueue(T obj)
        {
            q.Enqueue(obj);
            // The append happens outside the lock. The lock only stops two callers from trimming
            // at the same time, and the TryDequeue check ends the loop if the queue runs empty.
            lock (this)
            {
                T overflow;
                while (q.Count > Limit && q.TryDequeue(out overflow)) { }
            }
        }


        /// <summary>
        /// Appends the whole list in order before trimming once. A list longer than Limit therefore
        /// keeps only its last Limit items.
        /// </summary>
        public void Enqueue(List<T> objs)
        {
            foreach(T obj in objs)
            {
                q.Enqueue(obj);
            }

            lock (this)
            {
                T overflow;
                while (q.Count > Limit && q.TryDequeue(out overflow)) { }
            }
        }

        public int Count { get { return q.Count; } }

        /// <summary>
        /// Returns a snapshot copy from oldest to newest; later changes to the queue don't affect
        /// it.
        /// </summary>
        public List<T> GetData()
        {
            return q.ToArray().ToList<T>();
        }

        /// <summary>
        /// Gives the newest item, or default(T) when the queue is empty.
        /// </summary>
        public T GetLastOrDefault()
        {
            return q.LastOrDefault<T>();
        }
    }
}
