/*
 * Manages article tags through an ArticleTags data context. It covers search with optional usage
 * details, save, soft delete, hard delete, clearing a tag, restore, and lookups by id, name and
 * message views. Each write method calls InvalidateCache after the context call returns, which
 * removes the single cacheKey_AllActive entry. Restore chains GetById and Save, so it invalidates
 * too.
 */
using VALRITO.Libraries.Core.Extensions;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
    public class ArticleTagManager : BaseManager
    {
        #region Declaration Section

        private readonly ArticleTags articleTagContext;

        private const string cacheKey_AllActive = "ArticleTags_GetAllActive";
        #endregion Declaration Section

        #region Constructors

        public ArticleTagManager(string connectionString, string domainUser)
            : base(connectionString, domainUser)
        {
            this.articleTagContext = new ArticleTags(connectionString, domainUser);
        }

        #endregion Constructors

        #region Command

        /// <summary>
        /// Rejects null. A tag with an ArticleTagId is updated and one without is inserted. The
        /// context's returned tag replaces the argument before invalidation.
        /// </summary>
        public virtual ArticleTag Save(ArticleTag articleTag, Guid correlationId)
        {
            if (articleTag == null)
            {
                throw new ArgumentNullException("articleTag must be set");
            }

            if (articleTag.ArticleTagId.HasValue)
            {
                articleTag = this.articleTagContext.Update(articleTag, GetGuid(correlationId));
            }
            else
            {
                articleTag = this.articleTagContext.Insert(articleTag, GetGuid(correlationId));
            }

            InvalidateCache();

            return articleTag;
        }

        #endregion

        #region Queries

        /// <summary>
        /// includeUses is only a flag passed to the count. The Search overloads choose between
        /// returning tags alone and also filling a usage dictionary.
        /// </summary>
        public virtual int CountSearch(string filter, bool includeDeleted = false, bool includeUses = false)
        {
            return this.articleTagContext.CountSearch(filter, includeDeleted, includeUses);
        }

        public virtual List<ArticleTag> Search(int numberOfItems, int page, string filter = "", string orderBy = "", bool includeDeleted = false)
        {
            return this.articleTagContext.Search(numberOfItems, page, filter, orderBy, includeDeleted);
        }

        /// <summary>
        /// The context fills includeUses as an out argument with usage lists keyed by int,
        /// alongside the page of tags it returns.
        /// </summary>
        public virtual List<ArticleTag> Search(out Dictionary<int, List<ArticleTags.ArticleTagUsage>> includeUses, int numberOfItems, int page, string filter = "", string orderBy = "", bool includeDeleted = false)
        {
            return this.articleTagContext.Search(out includeUses, numberOfItems, page, filter, orderBy, includeDeleted);
        }

        #endregion Queries

        #region HardDelete

        /// <summary>
        /// Passes the whole tag to the context, whereas HardDelete and Clear take only an id. All
        /// three invalidate afterwards.
        /// </summary>
        public virtual void Delete(ArticleTag articleTag, Guid correlationId)
        {
            this.articleTagContext.Delete(articleTag, GetGuid(correlationId));

            InvalidateCache();
        }

        public virtual void HardDelete(int articleTagId, Guid correlationId)
        {
            this.articleTagContext.HardDelete(articleTagId , GetGuid(correlationId));

            InvalidateCache();
        }

        public virtual void Clear(int tagId, Guid correlationId)
        {
            this.articleTagContext.Clear(tagId, GetGuid(correlationId));

            InvalidateCache();
        }
        #endregion HardDelete

        #region Restore

        /// <summary>
        /// GetById must find the tag, since IsDeleted is set without a null check. Save then takes
        /// the update branch when the loaded tag has an ArticleTagId.
        /// </summary>
        public ArticleTag Restore(int key, Guid correlationId)
        {
            var question = GetById(key);
            question.IsDeleted = false;

            return this.Save(question, GetGuid(correlationId));
        }

        #endregion Restore

        #region Get By Key

        public ArticleTag GetById(int articleTagId)
        {
            return articleTagContext.SelectById(articleTagId);
        }

        #endregion Get By Key

        #region Get By Name

        public ArticleTag GetByName(string Name)
        {
            return articleTagContext.SelectByName(Name);
        }

        #endregion Get By Name

        #region Boolean fxs

        /// <summary>
        /// Same context call as GetByName; true means no tag with that name was returned.
        /// </summary>
        public bool IsNameAvailable(string name)
        {
            if (this.articleTagContext.SelectByName(name) == null)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Manager Functions

        /// <summary>
        /// One call for a batch of message view ids. The context builds the result as a dictionary
        /// of tag lists keyed by int.
        /// </summary>
        public Dictionary<int, List<ArticleTag>> GetByMessageViewIds(List<int> messageViewIds)
        {
            return articleTagContext.SelectByMessageViewIds(messageViewIds);
        }

        public void InvalidateCache()
        {
            _cache.Invalidate(cacheKey_AllActive);
        }

        #endregion Manager Functions
    }
}
