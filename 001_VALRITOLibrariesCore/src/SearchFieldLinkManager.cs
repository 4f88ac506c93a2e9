/*
 * Reads search field links from the SearchFieldLinks data context and keeps the lists for each
 * search field in the shared BaseManager cache. A single lookup by id bypasses the cache. Cached
 * lists are keyed by method name and search field id, and InvalidateCache drops those keys along
 * with the search field manager's.
 */
using LazyCache;
using VALRITO.Libraries.Core.Extensions;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Core
{
    public class SearchFieldLinkManager : BaseManager
    {
        private readonly SearchFieldLinks _searchFieldLinkContext;

        public SearchFieldLinkManager(string connectionString, string domainUser) : base(connectionString, domainUser)
        {
            _searchFieldLinkContext = new SearchFieldLinks(connectionString, domainUser);
        }

        public SearchFieldLink GetById(int searchFieldLinkId) => _searchFieldLinkContext.SelectById(searchFieldLinkId);

        public List<SearchFieldLink> GetAllBySearchFieldId(int searchFieldId)
        {
            const int CACHE_SLIDING_EXPIRATION_SECONDS = 60;

            var cacheKey = $"SearchFieldLinkManager_GetAllBySearchFieldId_{searchFieldId}";

            // LazyCache's GetOrAdd with a DateTimeOffset sets an absolute expiry. Despite the
            // constant's name, the entry lives at most 60 seconds from when it was added, however
            // often it is read, and changes in the database within that time show only after
            // InvalidateCache.
            return _cache.GetOrAdd(cacheKey, () => _searchFieldLinkContext.SelectAllBySearchFieldId(searchFieldId), DateTimeOffset.Now.AddSeconds(CACHE_SLIDING_EXPIRATION_SECONDS));
        }

        public List<SearchFieldLink> GetAllActiveBySearchFieldId(int searchFieldId)
        {
            const int CACHE_SLIDING_EXPIRATION_SECONDS = 60;

            var cacheKey = $"SearchFieldLinkManager_GetAllActiveBySearchFieldId_{searchFieldId}";

            // Filters IsActive in memory and caches the filtered list under its own key, so it
            // expires and reloads separately from the full list.
            return _cache.GetOrAdd(cacheKey, () => _searchFieldLinkContext.SelectAllBySearchFieldId(searchFieldId).Where(x => x.IsActive).ToList(), DateTimeOffset.Now.AddSeconds(CACHE_SLIDING_EXPIRATION_SECONDS));
        }

        public void InvalidateCache()
        {
            _cache.Invalidate(new List<string>()
            {
                "SearchFieldManager_",
                "SearchFieldLinkManager_",
            });
        }
    }
}
