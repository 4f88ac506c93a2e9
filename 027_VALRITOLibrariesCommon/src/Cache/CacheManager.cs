using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;

namespace VALRITO.Libraries.Common.Cache
{
    /// <summary>
    /// Holds one in-memory cache per name (mostly a connection string), for the life of the
    /// process. Every CachingService made on the same name shares its entries.
    /// </summary>
    public sealed class CacheManager
    {
        private readonly ConcurrentDictionary<string, NamedCacheProvider> _caches = new ConcurrentDictionary<string, NamedCacheProvider>();

        private CacheManager()
        {
        }

        public static CacheManager Instance { get; } = new CacheManager();

        /// <summary>
        /// The cache of that name, made on first use. A null name throws.
        /// </summary>
        public NamedCacheProvider GetCache(string name)
        {
            return _caches.GetOrAdd(name, n => new NamedCacheProvider(new MemoryCache(new MemoryCacheOptions())));
        }
    }

    /// <summary>
    /// The cache behind one name. Keys lists the keys it holds, so entries can be removed by key
    /// prefix.
    /// </summary>
    public class NamedCacheProvider : MemoryCacheProvider
    {
        private readonly MemoryCache _memoryCache;

        public NamedCacheProvider(MemoryCache memoryCache) : base(memoryCache)
        {
            _memoryCache = memoryCache;
        }

        public IEnumerable<string> Keys => _memoryCache.Keys.OfType<string>();
    }
}
