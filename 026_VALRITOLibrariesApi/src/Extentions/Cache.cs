using System;
using System.Diagnostics;
using System.Runtime.Caching;

namespace VALRITO.Libraries.Api.Extentions
{
    [Obsolete("Namespace VALRITO.Libraries.Api.Extentions is deprecated use VALRITO.Libraries.Api.Extensions instead.", true)]
    public class Cache
    {
        /// <summary>
        /// The store is MemoryCache.Default, shared process-wide, so keys can collide with any
        /// other code using the default cache.
        /// </summary>
        private static ObjectCache cache = MemoryCache.Default;
        /// <summary>
        /// Policy and callback are replaced on every Add, so these fields only ever hold the most
        /// recent call's values.
        /// </summary>
        private CacheItemPolicy policy;
        private CacheEntryRemovedCallback callback;

        /// <summary>
        /// Add a cache object with a specified time to live in seconds (TTL-Seconds) and priority
        /// </summary>
        /// <param name="cacheKeyName">Name of the key in the cache</param>
        /// <param name="cacheItem">The object to add to the cache</param>
        /// <param name="cachePriority">The priority of the item in the cache.</param>
        /// <param name="ttlSeconds">Time to live in seconds</param>
        public void Add(string cacheKeyName, 
                        object cacheItem, 
                        CachePriority cachePriority, 
                        double ttlSeconds)
        {
            //Register eventhandler for callback on remove
            callback = new CacheEntryRemovedCallback(this.OnCacheEntryRemoved_Callback);
            policy = new CacheItemPolicy();
            // Any value other than Default maps to NotRemovable, which keeps the entry through
            // memory-pressure trimming but not past its expiry.
            policy.Priority = cachePriority == CachePriority.Default ? CacheItemPriority.Default : CacheItemPriority.NotRemovable;
            // Expiry is absolute from now: a ttlSeconds of 30 removes the entry 30 seconds after
            // Add, however often it is read.
            policy.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(ttlSeconds);
            policy.RemovedCallback = callback; 
            // Set replaces an existing entry under the same key; the replaced entry fires the
            // removal callback.
            cache.Set(cacheKeyName, cacheItem, policy);
        }

        /// <summary>
        /// Returns a object from the cache by its key, if not found return null
        /// </summary>
        /// <param name="key">Key of the object to retrieve</param>
        /// <returns>The cached object, or null if not found.</returns>
        public object Get(string key)
        {
            return cache[key];
        }

        /// <summary>
        /// Remove an object from cache, if it exists.
        /// </summary>
        /// <param name="key">Key of the cached object</param>
        public void Remove(string key)
        {
            // Contains guards the removal so a missing key does nothing.
            if (cache.Contains(key))
            {
                cache.Remove(key);
            }
        }

        /// <summary>
        /// Event handler for when an object is removed from Cache,
        /// it writes the reason to the trace log.
        /// </summary>
        /// <param name="arguments">Arguments relating to the event</param>
        private void OnCacheEntryRemoved_Callback(CacheEntryRemovedArguments arguments)
        {
            // Value is written with its ToString, so the trace shows the type name unless the
            // object overrides it.
            Trace.WriteLine(
                "Reason: " + arguments.RemovedReason +
                " | Key-Name: " + arguments.CacheItem.Key +
                " | Value-Object: " + arguments.CacheItem.Value);
        }
    }
}
