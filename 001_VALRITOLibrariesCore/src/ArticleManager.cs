/*
 * Manages knowledge articles on top of QueriesDeleteBaseManager<Article>, which receives a new
 * Articles context through the base constructor call. The constructor keeps a typed reference by
 * casting the base's dynamicContext and registers InvalidateCache with the base through
 * SetInvalidateCache. Save calls InvalidateCache after every insert or update. Queries accept
 * tag-id and custom metadata filters. GetById expands stored metadata with
 * CustomMetaDataManager.DecompressCustomMetaDatas before returning the article.
 */
using VALRITO.Libraries.Core.Extensions;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
    public class ArticleManager : QueriesDeleteBaseManager<Article>
    {
        #region Declaration Section

        private readonly Articles articleContext;

        private const string cacheKey_AllActive = "Articles_GetAllActive";
        #endregion Declaration Section

        public ArticleManager(string databaseConnectionString, string currentUser)
            : base(databaseConnectionString, currentUser, new Articles(databaseConnectionString, currentUser))
        {
            // Assumes dynamicContext is the Articles instance handed to base; any other type there
            // makes this cast throw InvalidCastException.
            this.articleContext = (Articles)dynamicContext;
            SetInvalidateCache(InvalidateCache);
        }

        #region Queries

        /// <summary>
        /// Structured query path: the select, the where clauses and the ordering/paging object go
        /// to the context unchanged.
        /// </summary>
        public List<Article> Get(Model.Queries.ItemSelect select, List<Model.Queries.Interfaces.IQueryWhere> queryWhere, Model.Queries.OrderedPagedResult limitResult)
        {
            return this.articleContext.Select(select, queryWhere, limitResult);
        }
        #endregion Queries

        #region Command

        /// <summary>
        /// Rejects null. An article with an ArticleId is updated and one without is inserted. The
        /// returned article replaces the argument before the cache is cleared.
        /// </summary>
        public virtual Article Save(Article article, Guid correlationId)
        {

            if (article == null)
            {
                throw new ArgumentNullException("article must be set");
            }

            if (article.ArticleId.HasValue)
            {
                article = this.articleContext.Update(article, GetGuid(correlationId));
            }
            else
            {
                article = this.articleContext.Insert(article, GetGuid(correlationId));
            }

            this.InvalidateCache();

            return article;
        }

        #endregion

        #region Queries

        /// <summary>
        /// Unlike the other managers, the deleted flag here is a named parameter that defaults to
        /// false.
        /// </summary>
        public virtual int Count(bool includeDeleted = false, string filter = "", List<int> articleTagId = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            return this.articleContext.CountAll(includeDeleted, filter, articleTagId, customMetaDataFilters);
        }

        /// <summary>
        /// A bare GetAll() call binds to this overload rather than the all-optional one below, so
        /// it passes true, not that overload's default of false.
        /// </summary>
        public virtual List<Article> GetAll()
        {
            return this.articleContext.SelectAll(true);
        }

        public virtual List<Article> GetAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", List<int> articleTagIds = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            return this.articleContext.SelectAll(includeDeleted, numberOfItems, page, filter, orderBy, articleTagIds, customMetaDataFilters);
        }

        /// <summary>
        /// Only this lookup decompresses CustomMetaDatas; GetAll, GetByTitle and the
        /// related-by-resource queries return metadata as the context gives it. An unknown id
        /// returns null without decompressing.
        /// </summary>
        public Article GetById(int articleId)
        {
            Article article = this.articleContext.SelectById(articleId);
            if (article != null)
            {
                article.CustomMetaDatas = CustomMetaDataManager.DecompressCustomMetaDatas(article.CustomMetaDatas);
            }
            return article;
        }
        public List<Article> GetAllRelatedByResourceId(int resourceId)
        {
            return this.articleContext.SelectAllRelatedByResourceId(resourceId, true);
        }

        public List<Article> GetAllActiveRelatedByResourceId(int resourceId)
        {
            return this.articleContext.SelectAllRelatedByResourceId(resourceId, false);
        }

        public Article GetByTitle(string title)
        {
            return this.articleContext.SelectByTitle(title);
        }

        public bool IsTitleAvailable(string title)
        {
            if (this.articleContext.SelectByTitle(title) == null)
            {
                return true;
            }

            return false;
        }
        #endregion Queries

        #region Manager Functions

        /// <summary>
        /// Removes the single key cacheKey_AllActive; also registered with the base in the
        /// constructor.
        /// </summary>
        public void InvalidateCache()
        {
            this._cache.Invalidate(cacheKey_AllActive);
        }

        #endregion Manager Functions
    }
}
