/*
 * Reads and writes Article records through SQL Server stored procedures with Dapper, together with
 * their linked article tags, categories, applications, resources and custom metadata. Reads take
 * one of two routes: Dapper multi-mapping that folds joined rows into one Article per ArticleId,
 * or the base class's multi-result reads driven by lists of read methods. Insert and Update run
 * inside an ambient TransactionScope. Each writes the article row, then reconciles every child
 * link by comparing the requested list with the stored list by id, deletes links that are gone,
 * inserts new ones, and finally re-reads the article through SelectById.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Types;
using VALRITO.Libraries.DAL.Base;
using Microsoft.Data.SqlClient;
using VALRITO.Libraries.Model.Queries;
using VALRITO.Libraries.Model.Queries.Interfaces;
using static VALRITO.Libraries.DAL.Base.DataAccess;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config.Comparers;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    public class Articles : DynamicDataAccessDelete<Article>
    {
        public Articles(string connectionString, string currentUser) :
            base(connectionString, currentUser, ConfigItemTypes.Article)
        { }

        #region Select

        /// <summary>
        /// QueryRaw is handed to SelectInternal as the callback that runs SQL text with its
        /// parameters and the select options.
        /// </summary>
        public List<Article> Select(ItemSelect select, List<IQueryWhere> queryWhere, OrderedPagedResult limitResult)
        {
            return SelectInternal(select, queryWhere, limitResult, QueryRaw);
        }

        /// <summary>
        /// Query from raw sql string.
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="p"></param>
        /// <param name="select"></param>
        /// <returns>Modified collection of items based on select conditions.</returns>
        private List<Article> QueryRaw(string sql, DynamicParameters p, ItemSelect select)
        {
            // The fold assumes that all rows for one ArticleId arrive next to each other. If rows
            // for the same id are interleaved with other ids, that id yields more than one Article
            // entry.
            Article current = null;
            var articles = new List<Article>();

            using (SqlConnection sqlConnection = GetSqlConnection())
            {
                // Tags are split out of each row only when the select includes the ArticleTag
                // type. Otherwise every row maps to a plain Article and ArticleTags is not set
                // here.
                if (select.Included != null && select.Included.Any(i =>
                    i.Type == ConfigItemTypes.ArticleTag))
                {
                    // getting some tags

                    sqlConnection.Query<Article, ArticleTag, Article>(
                        sql,
                        (adg, r) =>
                        {
                            // only create new object when ids are different, which happens when:
                            // - this is the first row of inner join result (current not set yet)
                            // - the row's master object is not the same as the current one
                            if (current == null ||
                                current.ArticleId != adg.ArticleId)
                            {
                                // Each new master gets a fresh list so it never keeps tags from an
                                // earlier article. For rows (1,T1),(1,T2),(2,no tag), article 1
                                // gets [T1,T2] and article 2 gets an empty list, because r is null
                                // for the tagless row.
                                adg.ArticleTags = new List<ArticleTag>();
                                articles.Add(adg);
                                current = adg;
                            }

                            // add the related object
                            if (r != null)
                                current.ArticleTags.Add(r);

                            // Dapper collects these return values one per row, so duplicates
                            // appear; that collection is discarded.
                            return current;
                        },
                        p,
                        splitOn: "ArticleTagId",
                        commandType: CommandType.Text);

                    // The result comes from the articles list filled by the callback, not from
                    // Query's per-row output.
                    return articles;
                }

                // Without tags, each result row becomes exactly one Article.
                return sqlConnection.Query<Article>(
                    sql,
                    p,
                    commandType: CommandType.Text).ToList();
            }
        }

        /// <summary>
        /// Forwards to the full overload with -1 for item count and page, empty filter and
        /// ordering, and no tag or metadata filters.
        /// </summary>
        public List<Article> SelectAll(bool includeDeleted)
        {
            return SelectAll(includeDeleted, -1, -1, string.Empty, string.Empty, null, null);
        }

        public List<Article> SelectAllRelatedByResourceId(int resourceId, bool includeDeleted)
        {
            var p = new DynamicParameters();

            // The parameter and procedure names must match the stored procedure exactly as spelled
            // here, or the binding fails.
            p.Add("@recourceId", resourceId);
            p.Add("@includeDeleted", includeDeleted);

            // Goes through the tag-splitting Query helper, so each article comes back with its
            // ArticleTags list filled.
            return Query("cnfg_Articles_SelectAllRelatedByRecourceId", p);
        }

        public List<Article> SelectAll(
            bool includeDeleted = false,
            int numberOfItems = -1,
            int page = -1,
            string filter = "",
            string orderBy = "",
            List<int> articleTagIds = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            // Common paging, filter and ordering parameters come first; then the tag ids and
            // metadata filters are added as table-valued parameters.
            var p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(p, customMetaDataFilters, "customMetaDataFilters");

            IdArrayTableType.AddIdTable(p, articleTagIds, "articleTagIds");

            // The first read method maps articles with their tags, and the second handles the
            // custom-metadata filter result. Rows are grouped by ArticleId.Value, so a row with a
            // null id throws.
            var readMethods = MakeReadMethods<Article, ArticleTag, CustomMetaData>(
                    DefaultReadMethod_List<Article, ArticleTag>,
                    DefaultReadMethod_CustomMetaDataFilterResult<Article>);

            return QueryMultiSelect(p, "cnfg_Articles_SelectAll",
                readMethods,
                a => a.ArticleId.Value);
        }

        public int CountAll(bool includeDeleted = false,
            string filter = "",
            List<int> articleTagIds = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            var p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);
            if (!String.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter);
            }

            IdArrayTableType.AddIdTable(p, articleTagIds, "articleTagIds");

            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(p, customMetaDataFilters, "customMetaDataFilters");

            return Count(p, "cnfg_Articles_CountAll");
        }

        #endregion

        #region Insert

        /// <summary>
        /// Creates the article, links its children and stores its custom metadata in one
        /// transaction, then returns the freshly read article.
        /// </summary>
        public virtual Article Insert(Article article, Guid correlationId)
        {
            var customMetaDatasData = new CustomMetaDatas(connectionString, currentUser);

            var p = new DynamicParameters();
            p.Add("@title", article.Title);
            p.Add("@content", article.Content);
            p.Add("@contentType", article.ContentType);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Article articleInserted;
            using (GetSqlConnection())
            {
                // TransactionScopeOption.Required joins an existing ambient transaction or starts
                // a new one. If any step throws, Complete is skipped and disposing the scope rolls
                // everything back.
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    // If the procedure returns no row, articleInserted is null and the next
                    // statement throws, which aborts the transaction.
                    articleInserted = QueryMultiSelect(p, "cnfg_Articles_Insert", GetDataToFetch_Single(),
                        a => a.ArticleId.Value).SingleOrDefault();

                    /* Insert all child objects */
                    article.ArticleId = articleInserted.ArticleId;

                    // Passing null as the old list makes each helper treat it as empty, so every
                    // requested child link is inserted. This works because the new id was copied
                    // onto the incoming article first.
                    InsertOrUpdateArticleTagsInArticle(article, null, correlationId);
                    InsertOrUpdateCategoriesInArticle(article, null, correlationId);
                    InsertOrUpdateApplicationsInArticle(article, null, correlationId);
                    InsertOrUpdateResourcesInArticle(article, null, correlationId);

                    /* insert custom metadatas */
                    customMetaDatasData.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(article, null, correlationId);

                    // Marks the scope for commit; the commit itself happens when the scope is
                    // disposed.
                    scope.Complete();
                }
            }

            // The re-read happens after the scope is disposed, so it returns the committed row
            // with its children and metadata as stored.
            return SelectById(articleInserted.ArticleId.Value);
        }

        #endregion

        #region Update

        /// <summary>
        /// A null child list on the incoming article removes every stored link of that kind,
        /// because the delete step treats null as keeping nothing. A null CustomMetaDatas leaves
        /// the stored metadata untouched.
        /// </summary>
        public virtual Article Update(Article article, Guid correlationId)
        {
            var customMetaDatasData = new CustomMetaDatas(connectionString, currentUser);

            var p = new DynamicParameters();
            p.Add("@articleId", article.ArticleId.Value);
            p.Add("@title", article.Title);
            p.Add("@content", article.Content);
            p.Add("@contentType", article.ContentType);
            // The casts read IsActive and IsDeleted through those types; if Article does not
            // derive from them, an InvalidCastException is thrown before any database work.
            p.Add("@isActive", ((ConfigActiveDeletedItem)article).IsActive);
            p.Add("@isDeleted", ((ConfigDeletedItem)article).IsDeleted);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                /* Get and delete custom metadatas */
                var oldMetadatas = customMetaDatasData.SelectByArticleId(article.ArticleId.Value);
                // The old metadata is read before the article row is updated, and that same
                // snapshot is passed to both the delete and the re-insert so they agree on what
                // existed.
                if (article.CustomMetaDatas != null)
                    customMetaDatasData.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(article, oldMetadatas, correlationId);

                // The mapped result is discarded; the caller gets the article from the final
                // SelectById instead.
                QueryMultiSelect(p, "cnfg_Articles_Update", GetDataToFetch_Single(), a => a.ArticleId.Value).SingleOrDefault();

                /* insert custom metadatas */
                if (article.CustomMetaDatas != null)
                    customMetaDatasData.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(article, oldMetadatas, correlationId);

                ArticleTags articleTagsData = new ArticleTags(connectionString, currentUser);
                // Tag links are read including deleted ones, so a requested tag that matches a
                // deleted link counts as existing and is not inserted again. The other three child
                // reads pass no such flag.
                var oldArticleTags = articleTagsData.SelectByArticleId(article.ArticleId.Value, includeDeleted: true);

                Categories categoriesData = new Categories(connectionString, currentUser);
                var oldCategories = categoriesData.SelectAllByArticleId(article.ArticleId.Value);

                Applications applicationsData = new Applications(connectionString, currentUser);
                var oldApplications = applicationsData.SelectAllByArticleId(article.ArticleId.Value);

                Resources resourcesData = new Resources(connectionString, currentUser);
                var oldResources = resourcesData.SelectAllByArticleId(article.ArticleId.Value);

                /* delete all child objects */
                DeleteArticleTagsInArticle(article, oldArticleTags, correlationId);
                // Every old child list is captured before any delete runs, so each delete and
                // insert pair works from the same snapshot.
                DeleteApplicationsInArticle(article, oldApplications, correlationId);
                DeleteCategoriesInArticle(article, oldCategories, correlationId);
                DeleteResourcesInArticle(article, oldResources, correlationId);

                /* Insert all child objects / RE-INSERT */
                InsertOrUpdateArticleTagsInArticle(article, oldArticleTags, correlationId);
                // Inserts compare against the pre-delete snapshot, so links that were kept are
                // skipped and only ids absent from the snapshot are added. For stored {1,2} and
                // requested {2,3}, link 1 is deleted, 2 is left alone and 3 is inserted.
                InsertOrUpdateCategoriesInArticle(article, oldCategories, correlationId);
                InsertOrUpdateApplicationsInArticle(article, oldApplications, correlationId);
                InsertOrUpdateResourcesInArticle(article, oldResources, correlationId);

                // If any child call above throws, this line is not reached and all changes,
                // including the metadata, are rolled back.
                scope.Complete();
            }

            return SelectById(article.ArticleId.Value);
        }

        #endregion Update

        #region LinkTo

        /// <summary>
        /// Sends one procedure call that relates each given article to one resource, category
        /// and/or application, along with a 1/0 flag per article taken from its IsRelatedBy…
        /// property.
        /// </summary>
        public void LinkToResourcesCategoriesApplications(
            List<Article> articles,
            int? resourceId,
            int? categoryId,
            int? applicationId,
            Guid correlationId)
        {
            // Nothing is sent when there are no articles or when no target id is given.
            if (articles == null || articles.Count == 0)
                return;

            if (resourceId == null && categoryId == null && applicationId == null)
                return;

            var p = new DynamicParameters();

            // For each target id that is given, its pair list gets one entry per article, in the
            // same order as the article ids. For articles 5 (IsRelatedByResource true) and 7
            // (null) with resourceId 3, the lists are articles [5,7] and resources [(3,1),(3,0)],
            // while categories and applications are sent as empty tables.
            var articlesIds = new List<int>();
            var resourcesIntKeyValues = new List<KeyValuePair<int, int>>();
            var categoriesIntKeyValues = new List<KeyValuePair<int, int>>();
            var applicationsIntKeyValues = new List<KeyValuePair<int, int>>();

            foreach (var a in articles)
            {
                // Throws if an article has no id, before any database call is made.
                articlesIds.Add(a.ArticleId.Value);

                if (resourceId.HasValue)
                    resourcesIntKeyValues.Add(new KeyValuePair<int, int>(resourceId.Value, a.IsRelatedByResource.GetValueOrDefault() ? 1 : 0));

                if (categoryId.HasValue)
                    categoriesIntKeyValues.Add(new KeyValuePair<int, int>(categoryId.Value, a.IsRelatedByCategory.GetValueOrDefault() ? 1 : 0));

                if (applicationId.HasValue)
                    applicationsIntKeyValues.Add(new KeyValuePair<int, int>(applicationId.Value, a.IsRelatedByApplication.GetValueOrDefault() ? 1 : 0));
            }

            IdArrayTableType.AddIdTable(p, articlesIds, "articles");
            IntKeyValuePairArrayTableType.AddIntKeyValuePairTable(p, resourcesIntKeyValues, "resources");
            IntKeyValuePairArrayTableType.AddIntKeyValuePairTable(p, categoriesIntKeyValues, "categories");
            IntKeyValuePairArrayTableType.AddIntKeyValuePairTable(p, applicationsIntKeyValues, "applications");

            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_Articles_LinkToResourcesCategoriesApplications");
        }

        #endregion

        #region InsertOrUpdateChildObject

        /// <summary>
        /// Deletes the links to tags that are stored but not requested, matching by id. For stored
        /// {1,2,3} and requested {2,4}, links 1 and 3 are deleted. A null requested list deletes
        /// every stored link. oldArticleTags must not be null.
        /// </summary>
        private void DeleteArticleTagsInArticle(
            Article article,
            List<ArticleTag> oldArticleTags,
            Guid correlationId)
        {
            List<ArticleTag> articleTagsToDelete;

            if (article.ArticleTags != null)
                articleTagsToDelete = oldArticleTags.Except(article.ArticleTags, new ArticleTag_Id_Comparer()).ToList();
            else
                articleTagsToDelete = oldArticleTags;

            foreach (var at in articleTagsToDelete)
            {
                var p = new DynamicParameters();
                p.Add("@articleId", article.ArticleId.Value);
                p.Add("@articleTagId", at.ArticleTagId.Value);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);
                Execute(p, "cnfg_ArticleTagsInArticle_Delete");
            }
        }

        /// <summary>
        /// Works the same way as the tag version: stored applications whose ids are missing from
        /// the requested list, or all stored ones when that list is null, are unlinked one call at
        /// a time.
        /// </summary>
        private void DeleteApplicationsInArticle(
            Article article,
            List<Application> oldApplications,
            Guid correlationId)
        {
            List<Application> applicationsToDelete;

            if (article.Applications != null)
                applicationsToDelete = oldApplications.Except(article.Applications, new Application_Id_Comparer()).ToList();
            else
                applicationsToDelete = oldApplications;

            foreach (var a in applicationsToDelete)
            {
                var p = new DynamicParameters();
                p.Add("@articleId", article.ArticleId.Value);
                p.Add("@applicationId", a.ApplicationId.Value);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);
                Execute(p, "cnfg_ApplicationsInArticle_Delete");
            }
        }

        private void DeleteResourcesInArticle(
            Article article,
            List<Resource> oldResources,
            Guid correlationId)
        {
            List<Resource> resourcesToDelete;

            // Except runs over IConfigItem. The Cast back to Resource cannot fail, because every
            // item left over comes from oldResources.
            if (article.Resources != null)
                resourcesToDelete = oldResources.Except<IConfigItem>(article.Resources, new Resource_Id_Comparer()).Cast<Resource>().ToList();
            else
                resourcesToDelete = oldResources;

            foreach (var a in resourcesToDelete)
            {
                var p = new DynamicParameters();
                p.Add("@articleId", article.ArticleId.Value);
                p.Add("@resourceId", a.ResourceId.Value);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);
                Execute(p, "cnfg_ResourcesInArticle_Delete");
            }
        }

        /// <summary>
        /// Stored categories whose ids are missing from the requested list, or all stored ones when
        /// that list is null, are unlinked one call at a time.
        /// </summary>
        private void DeleteCategoriesInArticle(
            Article article,
            List<Category> oldCategories,
            Guid correlationId)
        {
            List<Category> categoriesToDelete;

            if (article.Categories != null)
                categoriesToDelete = oldCategories.Except(article.Categories, new Category_Id_Comparer()).ToList();
            else
                categoriesToDelete = oldCategories;

            foreach (var c in categoriesToDelete)
            {
                var p = new DynamicParameters();
                p.Add("@articleId", article.ArticleId.Value);
                p.Add("@categoryId", c.CategoryId.Value);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);
                Execute(p, "cnfg_CategoriesInArticle_Delete");
            }
        }

        /// <summary>
        /// Adds a link for each requested tag whose id is not in the old list. A null or empty
        /// requested list adds nothing, and a null old list means every requested tag is new.
        /// </summary>
        private void InsertOrUpdateArticleTagsInArticle(
            Article article,
            List<ArticleTag> oldArticleTags,
            Guid correlationId)
        {
            if (article.ArticleTags == null || article.ArticleTags.Count == 0)
                return;

            if (oldArticleTags == null)
                oldArticleTags = new List<ArticleTag>();

            // The old list is not updated inside the loop, so a tag listed twice in the request is
            // sent to the insert procedure twice.
            foreach (var at in article.ArticleTags)
            {
                // if the new ArticleTag doesn't exist in the list of original list,
                // it is a brand new item, hence the need to create a new one otherwise, it already exists

                if (!oldArticleTags.Contains(at, new ArticleTag_Id_Comparer()))
                {
                    var p = new DynamicParameters();
                    // The id is passed as a nullable value, unlike in the delete path, so a tag
                    // without an id is sent as a database null instead of throwing here.
                    p.Add("@articleTagId", at.ArticleTagId);
                    p.Add("@articleId", article.ArticleId);
                    p.Add("@domainUser", currentUser);
                    p.Add("@correlationId", correlationId);
                    Execute(p, "cnfg_ArticleTagsInArticle_Insert");
                }
            }
        }

        /// <summary>
        /// Same rule as for tags: categories missing from the old list by id are linked, and a null
        /// or empty requested list links nothing.
        /// </summary>
        private void InsertOrUpdateCategoriesInArticle(
            Article article,
            IList<Category> oldCategories,
            Guid correlationId)
        {
            if (article.Categories == null || article.Categories.Count == 0)
                return;

            if (oldCategories == null)
                oldCategories = new List<Category>();

            foreach (var c in article.Categories)
            {
                // if the new Category doesn't exist in the list of original list,
                // it is a brand new item, hence the need to create a new one otherwise, it already exists

                if (!oldCategories.Contains(c, new Category_Id_Comparer()))
                {
                    var p = new DynamicParameters();
                    p.Add("@categoryId", c.CategoryId);
                    p.Add("@articleId", article.ArticleId);
                    p.Add("@domainUser", currentUser);
                    p.Add("@correlationId", correlationId);
                    Execute(p, "cnfg_CategoriesInArticle_Insert");
                }
            }
        }

        /// <summary>
        /// Same rule for resources: each requested resource whose id is not in the old list is
        /// linked to the article.
        /// </summary>
        private void InsertOrUpdateResourcesInArticle(
            Article article,
            IList<Resource> oldResources,
            Guid correlationId)
        {
            if (article.Resources == null || article.Resources.Count == 0)
                return;

            if (oldResources == null)
                oldResources = new List<Resource>();

            foreach (var res in article.Resources)
            {
                // if the new Resource doesn't exist in the list of original list,
                // it is a brand new item, hence the need to create a new one otherwise, it already exists

                if (!oldResources.Contains(res, new Resource_Id_Comparer()))
                {
                    var p = new DynamicParameters();
                    p.Add("@resourceId", res.ResourceId);
                    p.Add("@articleId", article.ArticleId);
                    p.Add("@domainUser", currentUser);
                    p.Add("@correlationId", correlationId);
                    Execute(p, "cnfg_ResourcesInArticle_Insert");
                }
            }
        }

        /// <summary>
        /// Same rule for applications: each requested application whose id is not in the old list
        /// is linked to the article.
        /// </summary>
        private void InsertOrUpdateApplicationsInArticle(
            Article article,
            IList<Application> oldApplications,
            Guid correlationId)
        {
            if (article.Applications == null || article.Applications.Count == 0)
                return;

            if (oldApplications == null)
                oldApplications = new List<Application>();

            foreach (var app in article.Applications)
            {
                // if the new Application doesn't exist in the list of original list,
                // it is a brand new item, hence the need to create a new one otherwise, it already exists

                if (!oldApplications.Contains(app, new Application_Id_Comparer()))
                {
                    var p = new DynamicParameters();
                    p.Add("@applicationId", app.ApplicationId);
                    p.Add("@articleId", article.ArticleId);
                    p.Add("@domainUser", currentUser);
                    p.Add("@correlationId", correlationId);
                    Execute(p, "cnfg_ApplicationsInArticle_Insert");
                }
            }
        }

        #endregion InsertOrUpdateChildObject

        /// <summary>
        /// With the error flag set, any call that resolves to this nullable overload fails to
        /// compile. Calls with an int argument bind to the int overload below.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public virtual Article SelectById(int? articleId)
        {
            return SelectById(articleId.Value);
        }

        /// <summary>
        /// Returns null when the procedure yields no row. If several rows come back, the first
        /// grouped article is returned.
        /// </summary>
        public Article SelectById(int articleId)
        {
            var p = new DynamicParameters();
            p.Add("@articleId", articleId);

            var result = QueryMultiSelect(p, "cnfg_Articles_SelectById", GetDataToFetch_Single(),
                a => a.ArticleId.Value).FirstOrDefault();

            return result;
        }

        /// <summary>
        /// Built on first use and then reused for the lifetime of this instance, so the read-method
        /// list is created only once.
        /// </summary>
        private List<QueryMultiSelectData<Article>> _dataToFetch_Single;
        private List<QueryMultiSelectData<Article>> GetDataToFetch_Single()
        {
            if (_dataToFetch_Single == null)
            {
                // Maps a single article with its tags from the first result, then attaches its
                // custom metadata from the next result.
                _dataToFetch_Single = MakeReadMethods<Article, ArticleTag, CustomMetaData>(
                    DefaultReadMethod_List_Single<Article, ArticleTag>,
                    DefaultReadMethod_CustomMetaDatasIn<Article>);
            }

            return _dataToFetch_Single;
        }

        /// <summary>
        /// Returns the first article with the given title, with its tags, or null when there is
        /// none.
        /// </summary>
        public virtual Article SelectByTitle(string title)
        {
            var p = new DynamicParameters();
            p.Add("@title", title);

            return Query("cnfg_Articles_SelectByTitle", p).FirstOrDefault();
        }

        /// <summary>
        /// Uses the same row-folding as QueryRaw, but calls a stored procedure and always splits
        /// tags out on the ArticleTagId column.
        /// </summary>
        private List<Article> Query(string procedureName, DynamicParameters p)
        {
            Article current = null;
            var articles = new List<Article>();

            using (SqlConnection sqlConnection = GetSqlConnection())
            {
                sqlConnection.Query<Article, ArticleTag, Article>(
                    procedureName,
                    (adg, r) =>
                    {
                        // only create new object when ids are different, which happens when:
                        // - this is the first row of inner join result (current not set yet)
                        // - the row's master object is not the same as the current one
                        if (current == null ||
                            current.ArticleId != adg.ArticleId)
                        {
                            adg.ArticleTags = new List<ArticleTag>();
                            articles.Add(adg);
                            current = adg;
                        }

                        // add the related object
                        if (r != null)
                            current.ArticleTags.Add(r);

                        return current;
                    },
                    p,
                    splitOn: "ArticleTagId",
                    commandType: CommandType.StoredProcedure);
            }

            // Returns the articles in the order of their first row, with one entry per run of rows
            // that share an id.
            return articles;
        }
    }
}
