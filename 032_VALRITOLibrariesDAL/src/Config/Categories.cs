/*
 * Wraps the category stored procedures behind a data-access class derived from DataAccess,
 * building Dapper DynamicParameters for each call. Reads go to the protected Query method, the
 * inherited Count helper, or QueryLight. Query opens a connection, runs the named procedure, and
 * maps each row into a Category with its MonitorAgent, merging adjacent rows that share a
 * CategoryId into one object. Insert, Update and Delete stamp the current user and a
 * caller-supplied correlation id into the parameters, and run inside a TransactionScope that is
 * completed only after the procedure returns. Optional filter, id-list and ordering strings are
 * left off the call when empty or blank.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using Microsoft.Data.SqlClient;
using System.Transactions;



namespace VALRITO.Libraries.DAL.Config
{
    /// <summary>
    /// Class to Manage the Data Layer Functions available for Categories
    /// </summary>
    public class Categories : DataAccess
    {
        /// <summary>
        /// Constructor for a DataHandler managing Categories
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        /// <param name="currentUser">User currently using the system</param>
        public Categories(string connectionString, string currentUser) : base(connectionString, currentUser)
        { }

        #region Public Methods

        /// <summary>
        /// Returns a list of Categories
        /// </summary>
        public IList<Category> SelectAll(bool includeDeleted)
        {
            // This overload sends only the deleted flag, with no paging or filtering.
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted, DbType.Boolean, ParameterDirection.Input);

            return Query(p, "cnfg_Categories_SelectAll").ToList();
        }

        /// <summary>
        /// This paged overload calls the same procedure as the unpaged one. The numberOfItems and
        /// page values are always sent, while the optional strings are added only when present.
        /// </summary>
        public IList<Category> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string monitorAgentIds = "", string orderBy = "")
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted, DbType.Boolean, ParameterDirection.Input);
            p.Add("@numberOfItems", numberOfItems, DbType.Int32, ParameterDirection.Input);
            p.Add("@page", page, DbType.Int32, ParameterDirection.Input);

            // The filter is tested with IsNullOrEmpty, so a whitespace-only filter such as " " is
            // still sent. The monitorAgentIds and orderBy strings use IsNullOrWhiteSpace and are
            // dropped in that case.
            if (!String.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter, DbType.String, ParameterDirection.Input);
            }

            // Monitor agent ids travel as a single string parameter, not as a table-valued list.
            if (!string.IsNullOrWhiteSpace(monitorAgentIds))
            {
                p.Add("@monitorAgentIds", monitorAgentIds, DbType.String, ParameterDirection.Input);
            }

            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy, DbType.String, ParameterDirection.Input);
            }

            return Query(p, "cnfg_Categories_SelectAll").ToList();
        }

        /// <summary>
        /// This applies the same optional-parameter rules for filter and monitorAgentIds as the
        /// paged SelectAll, but sends no paging or ordering values.
        /// </summary>
        public int CountAll(bool includeDeleted, string filter = "", string monitorAgentIds = "")
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted, DbType.Boolean, ParameterDirection.Input);

            if (!String.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter, DbType.String, ParameterDirection.Input);
            }

            if (!string.IsNullOrWhiteSpace(monitorAgentIds))
            {
                p.Add("@monitorAgentIds", monitorAgentIds, DbType.String, ParameterDirection.Input);
            }

            return Count(p, "cnfg_Categories_CountAll");
        }

        /// <summary>
        /// Because the error flag is true, any code that calls this method fails to compile. The
        /// method only forwards to SelectById.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public Category SelectByKey(int categoryId)
        {
            return SelectById(categoryId);
        }

        public Category SelectById(int categoryId)
        {
            var p = new DynamicParameters();
            p.Add("@categoryId", categoryId, DbType.Int32, ParameterDirection.Input);

            // FirstOrDefault yields null when the procedure returns no row for the id.
            return Query(p, "cnfg_Categories_SelectByKey").FirstOrDefault();
        }

        public Category SelectByName(string name)
        {
            var p = new DynamicParameters();
            // The name is passed through unchanged, so a null name reaches the procedure as-is.
            p.Add("@name", name, DbType.String, ParameterDirection.Input);

            return Query(p, "cnfg_Categories_SelectByName").FirstOrDefault();
        }

        public IList<Category> SelectByMonitorAgentId(int monitorAgentId, bool includeDeleted)
        {
            var p = new DynamicParameters();
            p.Add("@monitorAgentId", monitorAgentId, DbType.Int32, ParameterDirection.Input);
            p.Add("@includeDeleted", includeDeleted, DbType.Boolean, ParameterDirection.Input);

            return Query(p, "cnfg_Categories_SelectByMonitorAgentId").ToList();
        }

        public IList<Category> SelectAllByMessageViewId(int messageViewId)
        {
            var p = new DynamicParameters();
            p.Add("@messageViewid", messageViewId, DbType.Int32, ParameterDirection.Input);

            return Query(p, "cnfg_Categories_SelectByMessageViewId").ToList();
        }

        public IList<Category> SelectAllRelatedByMessageViewId(int messageViewId, int numberOfItems, int page, string filter = "", string orderBy = null, int[] sourceIds = null)
        {
            var p = new DynamicParameters();
            p.Add("@messageViewid", messageViewId, DbType.Int32, ParameterDirection.Input);
            p.Add("@numberOfItems", numberOfItems, DbType.Int32, ParameterDirection.Input);
            p.Add("@page", page, DbType.Int32, ParameterDirection.Input);
            // Unlike the SelectAll overloads, the filter is always sent here, even when it is
            // empty or null.
            p.Add("@filter", filter, DbType.String, ParameterDirection.Input);

            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy, DbType.String, ParameterDirection.Input);
            }

            // The null-conditional operator turns a null array into a null list before it is
            // handed to AddIntTable.
            p.AddIntTable(sourceIds?.ToList(), "sourceIds");

            return Query(p, "cnfg_Categories_SelectAllRelatedByMessageViewId").ToList();
        }
        public List<Category> SelectAllByArticleId(int articleId)
        {
            var p = new DynamicParameters();
            p.Add("@articleId", articleId, DbType.Int32, ParameterDirection.Input);

            // The list built by Query is returned directly, without a ToList copy.
            return Query(p, "cnfg_Categories_SelectByArticleId");
        }

        public int CountAllRelatedByMessageViewId(int messageViewId, string filter = "", int? sourceId = null)
        {
            // A single nullable id is wrapped into a one-element array, so 7 becomes new[] { 7 }.
            // A null id becomes a null array, so both overloads share one procedure call.
            return CountAllRelatedByMessageViewId(messageViewId, filter, sourceId.HasValue ? new[] { sourceId.Value } : null);
        }

        public int CountAllRelatedByMessageViewId(int messageViewId, string filter = "", int[] sourceIds = null)
        {
            var p = new DynamicParameters();
            p.Add("@messageViewId", messageViewId, DbType.Int32, ParameterDirection.Input);
            p.Add("@filter", filter, DbType.String, ParameterDirection.Input);
            p.AddIntTable(sourceIds?.ToList(), "sourceIds");

            return Count(p, "cnfg_Categories_CountAllRelatedByMessageViewId");
        }

        /// <summary>
        /// Only CategoryId is read from the category, so the object must be non-null, but its other
        /// fields do not matter.
        /// </summary>
        public virtual void Delete(Category category, Guid correlationId)
        {
            using (var conn = GetSqlConnection())
            {
                var p = new DynamicParameters();
                p.Add("@categoryId", category.CategoryId, DbType.Int32, ParameterDirection.Input);
                p.Add("@domainUser", currentUser, DbType.String, ParameterDirection.Input);
                p.Add("@correlationId", correlationId, DbType.Guid, ParameterDirection.Input);

                using (var scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    conn.Execute("cnfg_Categories_Delete", p, commandType: CommandType.StoredProcedure);
                    // If Execute throws, Complete is skipped and disposing the scope rolls the
                    // transaction back.
                    scope.Complete();
                }
            }
        }

        public Category Update(Category category, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@categoryId", category.CategoryId, DbType.Int32, ParameterDirection.Input);
            p.Add("@name", category.Name, DbType.String, ParameterDirection.Input);
            p.Add("@description", category.Description, DbType.String, ParameterDirection.Input);
            p.Add("@website", category.WebSite, DbType.String, ParameterDirection.Input);
            // MonitorAgent must be set on the category, otherwise a NullReferenceException is
            // thrown before any database call.
            p.Add("@monitorAgentId", category.MonitorAgent.MonitorAgentId, DbType.Int32, ParameterDirection.Input);
            p.Add("@domainUser", currentUser, DbType.String, ParameterDirection.Input);
            p.Add("@isDeleted", category.IsDeleted, DbType.Boolean, ParameterDirection.Input);
            p.Add("@correlationId", correlationId, DbType.Guid, ParameterDirection.Input);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // The category variable is replaced by the row the procedure returns. If no row
                // comes back, the caller receives null instead of the object it passed in.
                category = Query(p, "cnfg_Categories_Update").FirstOrDefault();

                scope.Complete();
            }

            return category;
        }

        public Category Insert(Category category, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@name", category.Name, DbType.String, ParameterDirection.Input);
            p.Add("@description", category.Description, DbType.String, ParameterDirection.Input);
            p.Add("@website", category.WebSite, DbType.String, ParameterDirection.Input);
            // As in Update, a category without a MonitorAgent throws here, before the transaction
            // starts.
            p.Add("@monitorAgentId", category.MonitorAgent.MonitorAgentId, DbType.Int32, ParameterDirection.Input);
            p.Add("@domainUser", currentUser, DbType.String, ParameterDirection.Input);
            p.Add("@correlationId", correlationId, DbType.Guid, ParameterDirection.Input);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                category = Query(p, "cnfg_Categories_Insert").FirstOrDefault();
                scope.Complete();
            }

            return category;
        }

        /// <summary>
        /// The numberOfItems and page values default to -1 and are sent exactly as given. The two
        /// id lists go through AddIdTable rather than the AddIntTable helper used elsewhere in this
        /// class.
        /// </summary>
        public List<Category> SelectByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems = -1, int page = -1, string filter = "")
        {
            var parameters = new DynamicParameters();
            parameters.AddIdTable(serviceIds, "@serviceIds");
            parameters.AddIdTable(contractIds, "@contractIds");
            parameters.Add("@numberOfItems", numberOfItems, DbType.Int32);
            parameters.Add("@page", page, DbType.Int32);

            if (!String.IsNullOrWhiteSpace(filter))
            {
                parameters.Add("@filter", filter, DbType.String);
            }

            // The inherited QueryLight is used instead of the protected Query, so these rows do
            // not pass through the MonitorAgent multi-mapping below.
            return QueryLight<Category>(parameters, "cnfg_Categories_SelectByServiceIdsOrContractIds");
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Will query the database and return materialized Category objects
        /// </summary>
        /// <param name="p">Dapper Dynamic parameter to be used in the query</param>
        /// <param name="procedureName">Procedure name to be executed</param>
        /// <returns>List of Category</returns>
        protected List<Category> Query(DynamicParameters p, string procedureName)
        {
            // The currentCategory variable is shared by every mapper callback and remembers the
            // category built from the previous row.
            Category currentCategory = null;
            var categories = new List<Category>();

            using (var conn = GetSqlConnection())
            {
                // The splitOn argument makes the MonitorAgentId column, and every column after it,
                // bind to the MonitorAgent. The method returns the categories list filled inside
                // the callback, not Dapper's result sequence. This relies on Dapper's default
                // buffered query, which runs the callback for every row before the connection is
                // disposed.
                var category = conn.Query<Category, MonitorAgent, Category>(procedureName,
                (c, s) =>
                {
                    // Rows merge only when they are adjacent. Ids 1, 1, 2 yield two categories,
                    // but 1, 2, 1 yield three, so the procedure's row order decides the grouping.
                    if (currentCategory == null || currentCategory.CategoryId != c.CategoryId)
                    {
                        categories.Add(c);
                        currentCategory = c;
                    }
                    // A row with no agent data leaves the category's existing MonitorAgent
                    // untouched. When several rows for one category carry agents, the last row's
                    // agent wins.
                    if (s != null)
                    {
                        currentCategory.MonitorAgent = s;
                    }
                    return currentCategory;
                }, p, commandType: CommandType.StoredProcedure, splitOn: "MonitorAgentId");
            }

            return categories;
        }

        #endregion Protected Methods
    }
}
