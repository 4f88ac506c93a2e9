using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// The category manager class
    /// </summary>
    public class CategoryManager : BaseManager
    {
        private readonly Categories categoryContext;

        /// <summary>
        /// Initialises a new instance of <see cref="CategoryManager"/>.
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        /// <param name="domainUser">Current user</param>
        public CategoryManager(string connectionString, string domainUser)
            : base(connectionString, domainUser)
        {
            categoryContext = new Categories(connectionString, domainUser);
        }
        /// <summary>
        /// Get all categories.
        /// </summary>
        public IList<Category> GetAll()
        {
            // Passing true includes deleted categories; GetAllActive passes false.
            return categoryContext.SelectAll(true);
        }

        /// <summary>
        /// Get all active categories (not deleted).
        /// </summary>
        public IList<Category> GetAllActive()
        {
            return categoryContext.SelectAll(false);
        }

        /// <summary>
        /// Get all categories.
        /// </summary>
        /// <param name="numberOfItems">The amount of items to return, set to -1 to get all the items</param>
        /// <param name="page">The page number the items are fetched from, The first page is page 0</param>
        /// <param name="filter">Filter</param>
        /// <param name="orderBy">Filter</param>
        /// <param name="sourceIds">Monitor Agent Ids separated by ,</param>
        public IList<Category> GetAll(int numberOfItems, int page, string filter = "", string sourceIds = "", string orderBy = "")
        {
            // Page numbers start at 0; numberOfItems of -1 returns every item.
            return categoryContext.SelectAll(true, numberOfItems, page, filter, sourceIds, orderBy).ToList();
        }

        /// <summary>
        /// Get all active categories (not deleted).
        /// </summary>
        /// <param name="numberOfItems">The amount of items to return, set to -1 to get all the items</param>
        /// <param name="page">The page number the items are fetched from, The first page is page 0</param>
        /// <param name="filter">Filter</param>
        /// <param name="orderBy">Filter</param>
        /// <param name="sourceIds">Monitor Agent Ids separated by ,</param>
        public IList<Category> GetAllActive(int numberOfItems, int page, string filter = "", string sourceIds = "", string orderBy = "")
        {
            return categoryContext.SelectAll(false, numberOfItems, page, filter, sourceIds, orderBy).ToList();
        }

        /// <summary>
        /// Count all categories.
        /// </summary>
        /// <param name="filter">Filter</param>
        /// <param name="sourceIds">Monitor Agent Ids separated by ,</param>
        public int CountAll(string filter = "", string sourceIds = "")
        {
            // The count includes deleted categories, so it matches GetAll and not GetAllActive.
            return categoryContext.CountAll(true, filter, sourceIds);
        }

        /// <summary>
        /// Count all active categories (not deleted).
        /// </summary>
        /// <param name="filter">Filter</param>
        /// <param name="sourceIds">Monitor Agent Ids separated by ,</param>
        public int CountAllActive(string filter = "", string sourceIds = "")
        {
            return categoryContext.CountAll(false, filter, sourceIds);
        }

        /// <summary>
        /// Gets a category by the certain category id.
        /// </summary>
        /// <param name="categoryId">Category id</param>
        /// <returns>A category</returns>
        [Obsolete("Use GetById")]
        public Category GetByKey(int categoryId)
        {
            // Kept only to forward old callers to GetById.
            return GetById(categoryId);
        }

        /// <summary>
        /// Gets a category by the certain category id.
        /// </summary>
        /// <param name="categoryId">Category id</param>
        /// <returns>A category</returns>
        public Category GetById(int categoryId)
        {
            return categoryContext.SelectById(categoryId);
        }

        /// <summary>
        /// Gets a category by the certain category name.
        /// </summary>
        /// <param name="name">Category name</param>
        /// <returns>A category</returns>
        public Category GetByName(string name)
        {
            return categoryContext.SelectByName(name);
        }

        /// <summary>
        /// Gets categories by the certain MonitorAgent id.
        /// </summary>
        /// <param name="sourceId">The MonitorAgent Id</param>
        /// <returns>A list of Categories</returns>
        public IList<Category> GetByMonitorAgentId(int sourceId)
        {
            // The true flag includes deleted categories; GetActiveByMonitorAgentId passes false.
            return categoryContext.SelectByMonitorAgentId(sourceId, true);
        }

        /// <summary>
        /// Get all categories by article id.
        /// </summary>
        /// <param name="articleId">The Article Integration Id</param>
        public List<Category> GetByArticleId(int articleId)
        {
            return categoryContext.SelectAllByArticleId(articleId);
        }

        /// <summary>
        /// Gets active categories by the certain MonitorAgent id.
        /// </summary>
        /// <param name="sourceId">The MonitorAgent Id</param>
        /// <returns>A list of Categories</returns>
        public IList<Category> GetActiveByMonitorAgentId(int sourceId)
        {
            return categoryContext.SelectByMonitorAgentId(sourceId, false);
        }

        /// <summary>
        /// Gets related categories by the certain MessageView id.
        /// </summary>
        /// <param name="messageViewId">The MessageView Id</param>
        /// <param name="numberOfItems">Number of items index from 0</param>
        /// <param name="page">Number of page</param>
        /// <param name="filter">Filter</param>
        /// <param name="orderBy">Order by filter</param>
        /// <param name="sourceIds">Array of Monitor Agents</param>
        /// <returns>A list of Categories</returns>
        public IList<Category> GetAllRelatedByMessageViewId(int messageViewId, int numberOfItems, int page, string filter = "", string orderBy = null, int[] sourceIds = null)
        {
            // Null sourceIds and orderBy are passed on as they are; the data layer decides what a
            // null filter means.
            return categoryContext.SelectAllRelatedByMessageViewId(messageViewId, numberOfItems, page, filter, orderBy, sourceIds);
        }

        /// <summary>
        /// Count related categories by the certain MessageView id.
        /// </summary>
        /// <param name="messageViewId">The MessageView Id</param>
        /// <param name="filter">Filter</param>
        /// <param name="sourceIds">Array of Monitor Agents</param>
        public int CountAllRelatedByMessageViewId(int messageViewId, string filter = "", int[] sourceIds = null)
        {
            return categoryContext.CountAllRelatedByMessageViewId(messageViewId, filter, sourceIds);
        }

        /// <summary>
        /// Gets all categories border to message view id.
        /// </summary>
        /// <param name="messageViewId">The MessageView Id</param>
        /// <returns>A list of Category</returns>
        public IList<Category> GetAllByMessageViewId(int messageViewId)
        {
            return categoryContext.SelectAllByMessageViewId(messageViewId);
        }

        /// <summary>
        /// Inserts a new Category.
        /// </summary>
        /// <param name="category">The new Category</param>
        /// <param name="correlationId">Correlation Id</param>
        public Category Insert(Category category, Guid correlationId)
        {
            // A null description is stored as an empty string.
            if (string.IsNullOrEmpty(category.Description))
            {
                category.Description = "";
            }
            return categoryContext.Insert(category, GetGuid(correlationId));
        }

        /// <summary>
        /// Updates a category.
        /// </summary>
        /// <param name="category">The category</param>
        /// <param name="correlationId">Correlation Id</param>
        public Category Update(Category category, Guid correlationId)
        {
            return categoryContext.Update(category, GetGuid(correlationId));
        }

        /// <summary>
        /// Restores a category
        /// </summary>
        /// <param name="categoryId">The category id</param>
        /// <param name="correlationId">Correlation Id</param>
        public Category Restore(int categoryId, Guid correlationId)
        {
            Category category = GetById(categoryId);
            // The category is fetched and saved with the deleted flag cleared. An unknown id
            // returns null here, and the next line then throws NullReferenceException.
            category.IsDeleted = false;
            // The category now has an id, so Save always takes the update path.
            return Save(category, GetGuid(correlationId));
        }

        /// <summary>
        /// Save: Inserts or Updates a category.
        /// </summary>
        /// <param name="category">The category</param>
        /// <param name="correlationId">Correlation Id</param>
        public Category Save(Category category, Guid correlationId)
        {
            // A category with an id is updated and one without is inserted. Neither path uses the
            // retry policy.
            if (category.CategoryId != null)
            {
                return Update(category, GetGuid(correlationId));
            }
            else
            {
                return Insert(category, GetGuid(correlationId));
            }
        }

        /// <summary>
        /// Deletes a category (flag as deleted).
        /// </summary>
        /// <param name="category">The category</param>
        /// <param name="correlationId">Correlation Id</param>
        public void Delete(Category category, Guid correlationId)
        {
            // Delete only flags the category as deleted, so Restore can bring it back.
            categoryContext.Delete(category, GetGuid(correlationId));
        }

        /// <summary>
        /// Checks wether a category name is available.
        /// </summary>
        /// <param name="categoryName">The category name</param>
        public bool IsNameAvailable(string categoryName)
        {
            // Any existing category with the name blocks its reuse.
            return categoryContext.SelectByName(categoryName) == null;
        }

        /// <summary>
        /// Get all categories by ServiceIds or by ContractIds
        /// </summary>
        /// <param name="serviceIds">The Service ids or null</param>
        /// <param name="contractIds">The Contracts ids or null</param>
        /// <param name="numberOfItems">The amount of items to return, set to -1 to get all the items</param>
        /// <param name="page">The page number the items are fetched from, The first page is page 0</param>
        /// <param name="filter">Filter</param>
        public List<Category> GetAllByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems = -1, int page = -1, string filter = "")
        {
            // Either id list may be null; the data layer matches on whichever list is supplied.
            return categoryContext.SelectByServiceIdsOrContractIds(serviceIds, contractIds, numberOfItems, page, filter);
        }
    }
}
