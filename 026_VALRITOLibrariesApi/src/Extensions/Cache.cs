using System;
using System.Diagnostics;
using System.Runtime.Caching;

namespace VALRITO.Libraries.Api.Extensions
{
    /// <summary>
    /// Entries with a time to live in MemoryCache.Default, shared process-wide.
    /// </summary>
    public class Cache
    {
        private static ObjectCache cache = MemoryCache.Default;

        /// <summary>
        /// Add a cache object with a specified time to live in seconds (TTL-Seconds) and priority
        /// </summary>
        /// <param name="cacheKeyName">Name of the key in the cache</param>
        /// <param name="cacheItem">The object to add to the cache</param>
        /// <param name="cachePriority">The priority of the item in the cache.</param>
        /// <param name="ttlSeconds">Time to live in seconds, counted from now</param>
        public void Add(string cacheKeyName, object cacheItem, CachePriority cachePriority, double ttlSeconds)
        {
            var policy = new CacheItemPolicy
            {
                Priority = cachePriority == CachePriority.Default ? CacheItemPriority.Default : CacheItemPriority.NotRemovable,
                AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(ttlSeconds),
                RemovedCallback = OnCacheEntryRemoved_Callback
            };
            cache.Set(cacheKeyName, cacheItem, policy);
        }

        /// <summary>
        /// Returns a object from the cache by its key, if not found return null
        /// </summary>
        public object Get(string key)
        {
            return cache[key];
        }

        /// <summary>
        /// Remove an object from cache, if it exists.
        /// </summary>
        public void Remove(string key)
        {
            cache.Remove(key);
        }

        /// <summary>
        /// Writes why an entry left the cache to the trace log.
        /// </summary>
        private void OnCacheEntryRemoved_Callback(CacheEntryRemovedArguments arguments)
        {
            Trace.WriteLine("Reason: " + arguments.RemovedReason + " | Key-Name: " + arguments.CacheItem.Key + " | Value-Object: " + arguments.CacheItem.Value);
        }
    }
}
