/*
 * Adds items to a ConcurrentBag one at a time and empties a bag by repeated TryTake.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Gallerel.Service.LoggingService.Models
{
    public static class ProcessingPluginExtensions
    {
        public static void AddRange<ProcessingPlugin>(this ConcurrentBag<ProcessingPlugin> that, IEnumerable<ProcessingPlugin> toAdd)
        {
            foreach (var ob in toAdd)
                that.Add(ob);
        }

        /// <summary>
        /// Loops until IsEmpty reports true. The lock is taken on the bag itself, so it only
        /// excludes other code that locks the same bag.
        /// </summary>
        public static void Clear(this ConcurrentBag<ProcessingPlugin> that)
        {
            lock (that)
            {
                while (!that.IsEmpty)
                {
                    that.TryTake(out _);
                }
            }
        }
    }
}
