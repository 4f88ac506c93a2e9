/*
 * Reads and writes article tags and their links to message views by calling named stored
 * procedures through Dapper, with DynamicParameters built anew in each method. The two Search
 * overloads share MakeSearchParams; the overload with an out dictionary also reads a second result
 * set of usages and groups them by tag id. Write calls pass currentUser and a caller-supplied
 * correlationId, and Insert and Update return a fresh copy read back through SelectById. Syncing a
 * message view's tags takes both InsertOrUpdateTagsInMessageView and DeleteTagsInMessageView with
 * the same new and old lists, since the first only adds links and the second only removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Comparers;
using Microsoft.Data.SqlClient;
using System.Transactions;
using static VALRITO.Libraries.DAL.TableTypes.IdArrayTableType;
using VALRITO.Libraries.DAL.Base;

namespace VALRITO.Libraries.DAL.Config
{
    public class ArticleTags : VALRITO.Libraries.DAL.Base.DataAccess
    {
        public ArticleTags(string connectionString, string currentUser) : base(connectionString, currentUser) { }

        private DynamicParameters MakeSearchParams(int numberOfItems, int page, string filter, string orderBy, bool includeDeleted, bool includeUses)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            // Filter is left out when null or empty, but orderBy is left out when null, empty or
            // whitespace, so a filter of spaces is still sent while an orderBy of spaces is not.
            if (!String.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter);
            }

            if (!String.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }

            p.Add("@includeDeleted", includeDeleted);
            p.Add("@includeUses", includeUses);
            return p;
        }

        /// <summary>
        /// Passes includeUses as false and no extra read methods, so only the tag rows are read.
        /// </summary>
        public List<ArticleTag> Search(int numberOfItems, int page, string filter = "", string orderBy = "", bool includeDeleted = false)
        {
            DynamicParameters p = MakeSearchParams(numberOfItems, page, filter, orderBy, includeDeleted, false);
            return QueryMultiSelect<ArticleTag>(p, "cnfg_ArticleTags_Search", null, null);
        }

        public List<ArticleTag> Search(out Dictionary<int, List<ArticleTagUsage>> includeUses, int numberOfItems, int page, string filter = "", string orderBy = "", bool includeDeleted = false)
        {
            DynamicParameters p = MakeSearchParams(numberOfItems, page, filter, orderBy, includeDeleted, true);
            // The lambda below cannot use the out parameter directly, as C# forbids capturing out
            // parameters, so usages gather here and are copied to includeUses once the query
            // returns.
            Dictionary<int, List<ArticleTagUsage>> includeUsesTemp = new Dictionary<int, List<ArticleTagUsage>>();/*Generic key value*/
            List<ArticleTag> tags = 
                QueryMultiSelect<ArticleTag>(p, "cnfg_ArticleTags_Search", MakeReadMethods<ArticleTag, ArticleTagUsage>(new ReadMethod<ArticleTag>((tpl, itemDictionary, grid) =>
                {
                    // Each usage row is split at its "Id" column: the columns before it become the
                    // tag id and the rest become an ArticleTagUsage. The map returns a dummy 1,
                    // and ToList makes every row pass through the lambda. A tag with no usage rows
                    // gets no dictionary entry.
                    grid.Read<Int32, ArticleTagUsage, Int32>((tagId, use) =>
                        {
                            if (includeUsesTemp.ContainsKey(tagId))
                            {
                                includeUsesTemp[tagId].Add(use);
                            }
                            else
                            {
                                includeUsesTemp[tagId] = new List<ArticleTagUsage>() { use };
                            }
                            return 1;
                        }, "Id")
                    .ToList();
                })),
                a => a.ArticleTagId.Value); // Create dictionary. Requires a unique identifier for tags.
                includeUses = includeUsesTemp;
                return tags;

        }

        /// <summary>
        /// Takes no paging arguments, so it counts every match for the filter rather than one page.
        /// </summary>
        public int CountSearch(string filter, bool includeDeleted = false, bool includeUses = false)
        {
            DynamicParameters p = new DynamicParameters();

            if (!String.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter);
            }

            p.Add("@includeDeleted", includeDeleted);
            p.Add("@includeUses", includeUses);

            return Count(p, "cnfg_ArticleTags_CountSearch");
        }

        /// <summary>
        /// Unlike SelectById, this returns a list and lets the caller include deleted tags.
        /// </summary>
        public List<ArticleTag> SelectByArticleTagId(int articelTagId, bool includeDeleted)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@articleTagId", articelTagId);

            p.Add("@includeDeleted", includeDeleted);

            return Query("cnfg_ArticleTags_SelectById", p);
        }

        /// <summary>
        /// Adds a new article tag to the system.
        /// </summary>
        /// <param name="article">The article tag to be added.</param>
        /// <returns>The newly created article tag.</returns>
        public virtual ArticleTag Insert(ArticleTag article, Guid correlationId)
        {
            // The new tag's id comes back from the insert procedure, so nothing but the name, user
            // and correlation id is sent.
            DynamicParameters thisParam = new DynamicParameters();
            thisParam.Add("@name", article.Name);
            thisParam.Add("@domainUser", currentUser);
            thisParam.Add("@correlationId", correlationId);

            using (SqlConnection connection = GetSqlConnection())
            {
                using (TransactionScope t = new TransactionScope(TransactionScopeOption.Required))
                {
                  
                   
                        // First throws if the procedure returns no row, and the scope is then
                        // disposed without Complete, so the transaction does not commit.
                        article = Query("cnfg_ArticleTags_Insert", thisParam).First();
                        t.Complete();
                    
                }
            }

            // Reads the tag back, so the caller gets what SelectById returns, which may be null if
            // that lookup finds nothing. ArticleTagId.Value throws if the returned row had no id.
            return SelectById(article.ArticleTagId.Value);
        }

        /// <summary>
        /// Updates an article tag based on its id.
        /// </summary>
        /// <param name="articleTag">The article tag to be updated.</param>
        /// <returns>Updated article tag.</returns>
        public virtual ArticleTag Update(ArticleTag articleTag, Guid correlationId)
        {
            // ArticleTagId.Value throws InvalidOperationException when the tag has no id, before
            // any database call is made.
            DynamicParameters p = new DynamicParameters();
            p.Add("@articleTagId", value: articleTag.ArticleTagId.Value);
            p.Add("@name", value: articleTag.Name);
            p.Add("@isActive", value: articleTag.IsActive);
            p.Add("@isDeleted", articleTag.IsDeleted);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using (TransactionScope t = new TransactionScope(TransactionScopeOption.Required))
            {
                // The row the procedure returns is discarded; SingleOrDefault still throws if it
                // returns more than one row.
                Query("cnfg_ArticleTags_Update", p).SingleOrDefault<ArticleTag>();
                t.Complete();
            }
            // Returns the stored state rather than the object passed in.
            return SelectById(articleTag.ArticleTagId.Value);
        }


        public List<ArticleTag> SelectByArticleId(int articleId, bool includeDeleted)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@articleId", articleId);
            p.Add("@includeDeleted", includeDeleted);
            return Query("cnfg_ArticleTags_SelectByArticleId", p);
        }

        public List<ArticleTag> SelectByMessageViewId(int messageViewId, bool includeDeleted)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@messageViewId", messageViewId);
            p.Add("@includeDeleted", includeDeleted);
            return Query("cnfg_Tags_SelectByMessageViewId", p);
        }

        public Dictionary<Int32, List<ArticleTag>> SelectByMessageViewIds(List<Int32> messageViewIds)
        {
            Dictionary<Int32, List<ArticleTag>> result = new Dictionary<Int32, List<ArticleTag>>();

            DynamicParameters p = new DynamicParameters();
            // AddIdTable comes from IdArrayTableType and sends the whole id list as one table
            // parameter, so one procedure call covers all views.
            p.AddIdTable(messageViewIds, "messageViewIds");

            using (var conn = GetSqlConnection())
            {
                // Each row is split at the ArticleTagId column: the columns before it give the
                // message view id, and the rest map to an ArticleTag. For example, rows (5, tag
                // 1), (5, tag 2) and (7, tag 1) give {5: [1, 2], 7: [1]}. Ids that return no rows
                // are absent from the dictionary.
                conn.Query<Int32, ArticleTag, Int32>(
                    "cnfg_Tags_SelectByMessageViewIds",
                    (messageViewId, tag) =>
                    {
                        if (!result.ContainsKey(messageViewId))
                            result[messageViewId] = new List<ArticleTag>();
                        result[messageViewId].Add(tag);
                        return messageViewId;
                    },
                    p,
                    splitOn: "ArticleTagId",
                    commandType: System.Data.CommandType.StoredProcedure);
            }

            return result;
        }

        /// <summary>
        /// Get article tag by articleTagId
        /// </summary>
        /// <param name="articleTagId">The identifier of the article tag.</param>
        /// <returns>The single article tag matching that ID.</returns>
        [Obsolete("Use SelectById", true)]
        public virtual ArticleTag SelectById(int? articleTagId)
        {
            return SelectById(articleTagId.Value);
        }

        public ArticleTag SelectById(int articleTagId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@articleTagId", articleTagId);
            // Returns null when no tag has that id; deleted tags are handled by whatever the
            // procedure does, since no includeDeleted flag is sent.
            return Query("cnfg_ArticleTags_SelectById", p).FirstOrDefault<ArticleTag>();
        }

        /// <summary>
        /// Get article tag by name
        /// </summary>
        /// <param name="name">The name of the article tag.</param>
        /// <returns>The single article tag matching that name.</returns>
        public virtual ArticleTag SelectByName(string name)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@name", name);
            // Returns the first matching row, or null when none match.
            return Query("cnfg_ArticleTags_SelectByName", p).FirstOrDefault<ArticleTag>();
        }

        /// <summary>
        /// Deletes an article tag by its id.
        /// </summary>
        /// <param name="article">The article tag to delete.</param>
        public virtual void Delete(ArticleTag article, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@articleId", article.ArticleTagId);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_ArticleTags_Delete");
        }

        /// <summary>
        /// Unlike Delete, this takes a bare id instead of a tag object.
        /// </summary>
        public virtual void HardDelete(int articleTagId, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@articleTagId", articleTagId);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_ArticleTags_HardDelete");
        }

        public void InsertOrUpdateTagsInMessageView(Int32 messageViewId, List<ArticleTag> newTags, List<ArticleTag> oldTags, Guid correlationId)
        {
            // A null or empty new list inserts nothing, so removals must go through
            // DeleteTagsInMessageView.
            if (newTags == null || newTags.Count == 0)
                return;
            if (oldTags == null)
                oldTags = new List<ArticleTag>();
            foreach (ArticleTag tag in newTags)
            {
                // Only tags missing from oldTags under ArticleTag_Id_Comparer are linked. With old
                // tags A and B and new tags B and C, as that comparer judges them, only C is
                // inserted. Each insert is a separate procedure call.
                if (!oldTags.Contains(tag, new ArticleTag_Id_Comparer()))
                {
                    DynamicParameters p = new DynamicParameters();
                    p.Add("@tagId", value: tag.ArticleTagId);
                    p.Add("@messageViewId", value: messageViewId);
                    p.Add("@domainUser", this.currentUser);
                    p.Add("@correlationId", correlationId);
                    Execute(p, "cnfg_TagsInMessageViews_Insert");
                }
            }
        }

        public void DeleteTagsInMessageView(Int32 messageViewId, List<ArticleTag> newTags, List<ArticleTag> oldTags, Guid correlationId)
        {
            // With no old tags there is nothing to unlink; a null newTags with old tags present
            // unlinks every old tag.
            if (oldTags == null)
                return;
            IEnumerable<ArticleTag> tagsToDelete;
            if (newTags != null)
                tagsToDelete = oldTags.Except(newTags, new ArticleTag_Id_Comparer()).ToList();
            else
                tagsToDelete = oldTags;
            foreach (ArticleTag tag in tagsToDelete)
            {
                DynamicParameters p = new DynamicParameters();
                p.Add("@messageViewId", messageViewId);
                // ArticleTagId.Value throws on a tag without an id, which stops the loop after
                // earlier deletes have already run.
                p.Add("@tagId", tag.ArticleTagId.Value);
                p.Add("@domainUser", this.currentUser);
                p.Add("@correlationId", correlationId);
                Execute(p, "cnfg_TagsInMessageViews_Delete");
            }

        }

        /// <summary>
        /// Executes cnfg_Tags_Clear for the specified tag id.
        /// </summary>
        /// <param name="tagId">The tag to clear.</param>
        /// <param name="correlationId">The correlation ID.</param>
        public void Clear(Int32 tagId, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@tagId", tagId);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_Tags_Clear");
        }

        /// <summary>
        /// Opens its own connection for each call and turns the rows into a list before the
        /// connection is disposed.
        /// </summary>
        private List<ArticleTag> Query(string procedureName, DynamicParameters p)
        {
            using (SqlConnection currentConnection = GetSqlConnection())
            {
                return currentConnection.Query<ArticleTag>(procedureName, p, commandType: System.Data.CommandType.StoredProcedure).ToList<ArticleTag>();
            }
        }

        /// <summary>
        /// Holds one usage row from the second result set of the Search overload that returns
        /// usages; Dapper fills it starting at the Id column.
        /// </summary>
        public class ArticleTagUsage
        {
            public int Id { get; set; }
            public string Type { get; set; }
            public string Name { get; set; }
            public string Description {get; set;}
        }
    }
}
