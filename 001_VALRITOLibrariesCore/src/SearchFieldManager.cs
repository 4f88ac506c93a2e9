/*
 * Serves search-field records and their expression types by forwarding calls to data-access
 * objects built in the constructor from one connection string and user. Each GetAll or CountAll
 * passes a leading true to the data layer where its Active twin passes false. Saves go through
 * Save, which calls InvalidateCache and then rereads the stored field with its links filled.
 * GetById and the data-type list are cached, while GetByIdWithSearchFieldLinks always reads from
 * the data layer.
 */
using VALRITO.Libraries.DAL;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using LazyCache;
using VALRITO.Libraries.Core.Extensions;
using VALRITO.Libraries.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Core
{
    public class SearchFieldManager : BaseManager
    {
        private readonly SearchFields searchFieldsContext;
        private readonly SearchFieldLinkManager searchFieldLinkContext;
        private readonly SearchFieldExpressionTypes searchFieldExpressionTypesContext;
        /// <summary>
        /// Kept together with domainUser so GetAllSearchFieldDataTypes can build a new
        /// SearchFieldDataTypes object on each cache miss.
        /// </summary>
        private readonly string connectionString;
        private readonly string domainUser;

        public SearchFieldManager(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
            this.searchFieldsContext = new SearchFields(connectionString, currentUser);
            this.searchFieldLinkContext = new SearchFieldLinkManager(connectionString, currentUser);
            this.searchFieldExpressionTypesContext = new SearchFieldExpressionTypes(connectionString, currentUser);
            this.connectionString = connectionString;
            this.domainUser = currentUser;
        }

        public IList<SearchField> GetAll()
        {
            return searchFieldsContext.SelectAll(true);
        }

        public IList<SearchField> GetAllActive()
        {
            return searchFieldsContext.SelectAll(false);
        }

        public List<SearchField> GetAll(
         int numberOfItems,
         int page,
         string filter = "",
         int? searchFieldDataTypeId = default(int?),
         string orderBy = "")
        {
            // numberOfItems, page, filter, data type and ordering pass through unchanged; only the
            // leading true differs from the call in GetAllActive.
            return searchFieldsContext.SelectAll(true, numberOfItems, page, filter, searchFieldDataTypeId, orderBy);
        }

        public List<SearchField> GetAllActive(
         int numberOfItems,
         int page,
         string filter = "",
         int? searchFieldDataTypeId = default(int?),
         string orderBy = "")
        {
            return searchFieldsContext.SelectAll(false, numberOfItems, page, filter, searchFieldDataTypeId, orderBy);
        }

        public IList<SearchField> GetAllByMessageType(int messageTypeId)
        {
            return searchFieldsContext.SelectForMessageType(messageTypeId);
        }

        public int CountAll(string filter = "", int? searchFieldDataTypeId = default(int?))
        {
            return searchFieldsContext.CountAll(true, filter, searchFieldDataTypeId);
        }

        public int CountAllActive(string filter = "", int? searchFieldDataTypeId = default(int?))
        {
            return searchFieldsContext.CountAll(false, filter, searchFieldDataTypeId);
        }

        /// <summary>
        /// Chooses update or insert by whether SearchFieldId is set. It returns a fresh read rather
        /// than the data layer's result, so the caller gets the field with SearchFieldLinks filled.
        /// </summary>
        public SearchField Save(SearchField searchField, Guid correlationId)
        {
            SearchField newSearchField;
            if (searchField.SearchFieldId != null)
            {
                newSearchField = searchFieldsContext.Update(searchField, GetGuid(correlationId));
            }
            else
            {
                newSearchField = searchFieldsContext.Insert(searchField, GetGuid(correlationId));
            }
            // Runs before the reread. The first string matches the start of GetById keys such as
            // SearchFieldManager_GetById_12.
            InvalidateCache();
            // Value throws InvalidOperationException if the inserted or updated item comes back
            // without an id.
            return GetByIdWithSearchFieldLinks(newSearchField.SearchFieldId.Value);
        }

        public SearchFieldExpressionType Insert(
          SearchFieldExpressionType searchFieldExpressionType,
          Guid correlationId)
        {
            return searchFieldExpressionTypesContext.Insert(searchFieldExpressionType, GetGuid(correlationId));
        }

        public SearchFieldExpressionType Update(
          SearchFieldExpressionType searchFieldExpressionType,
          Guid correlationId)
        {
            return searchFieldExpressionTypesContext.Update(searchFieldExpressionType, GetGuid(correlationId));
        }

        public void Delete(SearchFieldExpressionType searchFieldExpressionType, Guid correlationId)
        {
            searchFieldExpressionTypesContext.Delete(searchFieldExpressionType, correlationId);
        }

        /// <summary>
        /// includeDeleted is the same leading flag the other reads fix to true or false. The -1
        /// defaults are forwarded as they are, and ToList copies the result into a new List.
        /// </summary>
        public List<SearchFieldExpressionType> GetAllSearchFieldExpressionTypes(
          bool includeDeleted,
          int numberOfItems = -1,
          int page = -1,
          string filter = "")
        {
            return searchFieldExpressionTypesContext.SelectAll(includeDeleted, numberOfItems, page, filter).ToList<SearchFieldExpressionType>();
        }

        public int CountAllActiveSearchFieldExpressionTypes(string filter = "")
        {
            return searchFieldExpressionTypesContext.CountAll(false, filter);
        }

        public int CountAllSearchFieldExpressionTypes(string filter = "")
        {
            return searchFieldExpressionTypesContext.CountAll(true, filter);
        }

        public SearchFieldExpressionType GetSearchFieldExpressionTypeByKey(int key)
        {
            return searchFieldExpressionTypesContext.SelectById(key);
        }

        public SearchFieldExpressionType GetSearchFieldExpressionTypeByName(string name)
        {
            return searchFieldExpressionTypesContext.SelectByName(name);
        }

        /// <summary>
        /// Unlike Save, this does not call InvalidateCache, so a GetById entry for this field can
        /// stay until its 60-second expiry.
        /// </summary>
        public void Delete(SearchField searchField, Guid correlationId)
        {
            searchFieldsContext.Delete(searchField, GetGuid(correlationId));
        }

        /// <summary>
        /// Loads the field with its links, clears IsDeleted and routes it through Save, so the
        /// result is reread and the cache is cleared as on any other save.
        /// </summary>
        public SearchField Restore(int searchFieldId, Guid correlationId)
        {
            var searchField = GetByIdWithSearchFieldLinks(searchFieldId);
            searchField.IsDeleted = false;
            return Save(searchField, GetGuid(correlationId));
        }

        /// <summary>
        /// Caches per id under a key such as SearchFieldManager_GetById_12, with an absolute expiry
        /// 60 seconds after the miss that filled it. Unlike GetByIdWithSearchFieldLinks, it does
        /// not set SearchFieldLinks.
        /// </summary>
        public SearchField GetById(int searchFieldId)
        {
            string cacheKey = string.Format("SearchFieldManager_GetById_{0}", searchFieldId);
            return _cache.GetOrAdd(cacheKey, () =>
            {
                return searchFieldsContext.SelectById(searchFieldId);
            },
            DateTime.Now.AddSeconds(60));
        }

        /// <summary>
        /// Not cached. Each call reads the field and then overwrites its SearchFieldLinks with the
        /// link manager's list. If SelectById returns null, the assignment throws
        /// NullReferenceException.
        /// </summary>
        public SearchField GetByIdWithSearchFieldLinks(int searchFieldId)
        {
            var searchField = searchFieldsContext.SelectById(searchFieldId);
            searchField.SearchFieldLinks = searchFieldLinkContext.GetAllBySearchFieldId(searchFieldId);
            return searchField;
        }

        public List<SearchField> GetSearchFieldsByMessageViewId(int logViewId)
        {
            return searchFieldsContext.SelectAllByMessageViewId(logViewId);
        }

        public SearchField GetSearchFieldByName(string name)
        {
            return searchFieldsContext.SelectByName(name);
        }

        /// <summary>
        /// True only when SelectByName returns null.
        /// </summary>
        public bool IsNameAvailable(string searchFieldName)
        {
            var existingSearchField = searchFieldsContext.SelectByName(searchFieldName);
            if (existingSearchField == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A shared cache entry with a 20-minute lifetime. Its key begins with
        /// SearchFieldDataTypesManager_, which is neither of the strings InvalidateCache passes.
        /// </summary>
        public IList<SearchFieldDataType> GetAllSearchFieldDataTypes()
        {
            return _cache.GetOrAdd("SearchFieldDataTypesManager_GetAllSearchFieldDataTypes", () =>
                new SearchFieldDataTypes(connectionString, domainUser).SelectAll(),
                new TimeSpan(0, 20, 0));
        }

        /// <summary>
        /// Save calls this after each write; it is also public for other callers.
        /// </summary>
        public void InvalidateCache()
        {
            _cache.Invalidate(new List<string>() { "SearchFieldManager_", "SearchFieldLinkManager_" });
        }

    }
}
