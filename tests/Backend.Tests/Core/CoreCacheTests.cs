/*
 * Checks the Invalidate extensions on a LazyCache service over a cache named after this class.
 * Every key starting with a given prefix is dropped, a list removes several prefixes at once, and
 * a prefix with no match changes nothing.
 */
using System.Collections.Generic;
using LazyCache;
using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Core.Extensions;
using Xunit;

namespace Backend.Tests.Core
{
    public class CoreCacheTests
    {
        [Fact]
        public void Invalidate_RemovesEntriesByKeyPrefix()
        {
            IAppCache cache = new CachingService(CacheManager.Instance.GetCache(nameof(CoreCacheTests)));
            cache.Add("RoleManager_All", 1);
            cache.Add("UserManager_7", 2);
            cache.Add("LogViewManager_All", 3);

            cache.Invalidate(new List<string> { "RoleManager_", "UserManager_" });
            cache.Invalidate("Unknown_");

            // Get<int> returns 0 for a removed key, so (0, 0, 3) means only the LogViewManager_
            // entry survived.
            Assert.Equal((0, 0, 3), (cache.Get<int>("RoleManager_All"), cache.Get<int>("UserManager_7"), cache.Get<int>("LogViewManager_All")));
            cache.Invalidate("LogViewManager_");
            Assert.Equal(0, cache.Get<int>("LogViewManager_All"));
        }
    }
}
