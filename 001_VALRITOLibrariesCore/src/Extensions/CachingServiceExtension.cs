/*
 * Removes LazyCache entries whose keys start with one prefix, or with any of several prefixes. The
 * keys are read by casting the cache's provider to NamedCacheProvider, so any other provider type
 * throws InvalidCastException. An empty prefix matches every key.
 */
using VALRITO.Libraries.Core.Helpers;
using LazyCache;
using System;
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Common.Cache;

namespace VALRITO.Libraries.Core.Extensions
{
    public static class CachingServiceExtension
    {
        public static void Invalidate(this IAppCache cache, string filterStart)
        {
            // Matching keys are gathered into a list before any removal, so removing entries does
            // not change the sequence being read.
            var toBeDeleted = ((NamedCacheProvider)cache.CacheProvider).Keys.Where(k => k.StartsWith(filterStart)).ToList();
            foreach (var key in toBeDeleted)
            {
                cache.Remove(key);
            }

        }

        public static void Invalidate(this IAppCache cache, List<string> startFilters)
        {
            // An empty filter list matches no key, so nothing is removed.
            var toBeDeleted = ((NamedCacheProvider)cache.CacheProvider).Keys.Where(k => startFilters.Any((f) => k.StartsWith(f))).ToList();
            foreach (var key in toBeDeleted)
            {
                cache.Remove(key);
            }
        }
    }
}
