/*
 * Reads and writes search field expression type records through stored procedures, building a
 * Dapper parameter set for each call. All reads, plus Insert and Update, go through the shared
 * Query helper. That helper splits each result row into the type itself and its assembly details,
 * then attaches the assembly part to the Assembly property. Each write runs inside a
 * TransactionScope that is completed only after the procedure returns, so an exception leaves the
 * scope uncompleted and its work rolls back on disposal. Each write also sends the current user
 * and a caller-supplied correlation id.
 */
using Dapper;
using VALRITO.Libraries.Model.Config;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    public class SearchFieldExpressionTypes : DAL.Base.DataAccess
    {
        public SearchFieldExpressionTypes(string connectionString,
            string currentUser)
            : base(connectionString, currentUser)
        {
        }

        #region List

        /// <summary>
        /// Paged read: numberOfItems and page are passed through unchecked, so their base and
        /// bounds are whatever the procedure expects.
        /// </summary>
        public IList<SearchFieldExpressionType> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "")
        {
            var dp = new DynamicParameters();
            dp.Add("@includeDeleted", includeDeleted);
            dp.Add("@numberOfItems", numberOfItems);
            dp.Add("@page", page);
            // @s is added only for a non-empty filter, so a null filter and an empty filter both
            // send no @s parameter at all.
            if (!String.IsNullOrEmpty(filter))
            {
                dp.Add("@s", filter);
            }

            return Query(dp, "cnfg_SearchFieldExpressionTypes_SelectAll").ToList();
        }

        public IList<SearchFieldExpressionType> SelectAll(bool includeDeleted)
        {
            var dp = new DynamicParameters();
            dp.Add("@includeDeleted", includeDeleted);

            return Query(dp, "cnfg_SearchFieldExpressionTypes_SelectAll").ToList();
        }

        //Count all items for pagination
        public int CountAll(bool includeDeleted, string filter = "")
        {
            var dp = new DynamicParameters();
            dp.Add("@includeDeleted", includeDeleted);
            if (!String.IsNullOrEmpty(filter))
            {
                dp.Add("@s", filter);
            }

            return Count(dp, "cnfg_SearchFieldExpressionTypes_CountAll");
        }
        #endregion

        #region CRUD
        /// <summary>
        /// Identifies the row only by its id; the other properties of the passed object are not
        /// sent.
        /// </summary>
        public virtual void Delete(SearchFieldExpressionType searchFieldExpressionType, Guid correlationId)
        {
            using (SqlConnection conn = GetSqlConnection())
            {
                // Add parameters
                DynamicParameters odp = new DynamicParameters();
                odp.Add("@searchFieldExpressionTypeId", searchFieldExpressionType.SearchFieldExpressionTypeId);
                odp.Add("@domainUser", currentUser);
                odp.Add("@correlationId", correlationId);

                // Create transaction
                using (TransactionScope tran = new TransactionScope(TransactionScopeOption.Required))
                {
                    // Execute code based on parameters
                    conn.Execute("cnfg_SearchFieldExpressionTypes_Delete", odp, commandType: CommandType.StoredProcedure);

                    // Commit transaction
                    tran.Complete();
                    // Returning inside both using blocks still disposes the scope after Complete,
                    // and then the connection.
                    return;
                }
            }
        }

        public SearchFieldExpressionType Insert(SearchFieldExpressionType searchFieldExpressionType, Guid correlationId)
        {
            // Add parameters
            DynamicParameters odp = new DynamicParameters();

            odp.Add("@name", searchFieldExpressionType.Name);
            odp.Add("@description", searchFieldExpressionType.Description);
            odp.Add("@webSite", searchFieldExpressionType.WebSite);
            odp.Add("@settingsSchema", searchFieldExpressionType.SettingsSchema);
            // Assembly must be set, because Version and PluginGUID are read from it; a null
            // Assembly throws NullReferenceException before any database work.
            odp.Add("@version", searchFieldExpressionType.Assembly.Version);
            odp.Add("@pluginGUID", searchFieldExpressionType.Assembly.PluginGUID);
            odp.Add("@domainUser", currentUser);
            odp.Add("@correlationId", correlationId);

            // Create transaction
            using (TransactionScope tran = new TransactionScope(TransactionScopeOption.Required))
            {
                // Execute code based on parameters
                searchFieldExpressionType = Query(odp, "cnfg_SearchFieldExpressionTypes_Insert").FirstOrDefault();

                // Commit transaction
                tran.Complete();
            }

            // Returns the row the procedure selects back, not the argument; the result is null
            // when the procedure returns no row.
            return searchFieldExpressionType;
        }

        /// <summary>
        /// Unlike Insert, this sends isActive and isDeleted but no pluginGUID; Assembly must still
        /// be non-null because Version is read from it.
        /// </summary>
        public SearchFieldExpressionType Update(SearchFieldExpressionType searchFieldExpressionType, Guid correlationId)
        {
            // Add parameters
            DynamicParameters odp = new DynamicParameters();

            odp.Add("@searchFieldExpressionTypeId", searchFieldExpressionType.SearchFieldExpressionTypeId);
            odp.Add("@name", searchFieldExpressionType.Name);
            odp.Add("@description", searchFieldExpressionType.Description);
            odp.Add("@webSite", searchFieldExpressionType.WebSite);
            odp.Add("@settingsSchema", searchFieldExpressionType.SettingsSchema);
            odp.Add("@isActive", searchFieldExpressionType.IsActive);
            odp.Add("@isDeleted", searchFieldExpressionType.IsDeleted);
            odp.Add("@version", searchFieldExpressionType.Assembly.Version);
            odp.Add("@domainUser", currentUser);
            odp.Add("@correlationId", correlationId);

            // Create transaction
            using (TransactionScope tran = new TransactionScope(TransactionScopeOption.Required))
            {
                // Execute code based on parameters
                searchFieldExpressionType = Query(odp, "cnfg_searchFieldExpressionTypes_Update").FirstOrDefault();

                // Commit transaction
                tran.Complete();
            }

            return searchFieldExpressionType;
        }

        #endregion

        #region Select

        /// <summary>
        /// error: true turns any call into a compile error; the body only forwards to SelectById.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public SearchFieldExpressionType SelectByKey(int searchFieldExpressionTypeId) => SelectById(searchFieldExpressionTypeId);

        /// <summary>
        /// Calls the _SelectByKey procedure and returns the first row, or null when no row matches
        /// the id.
        /// </summary>
        public SearchFieldExpressionType SelectById(int searchFieldExpressionTypeId)
        {
            var dp = new DynamicParameters();
            dp.Add("@searchFieldExpressionTypeId", searchFieldExpressionTypeId);

            return Query(dp, "cnfg_SearchFieldExpressionTypes_SelectByKey").FirstOrDefault();
        }

        /// <summary>
        /// Returns the first row when several match the name, and null when none do.
        /// </summary>
        public SearchFieldExpressionType SelectByName(string name)
        {
            var dp = new DynamicParameters();
            dp.Add("@name", name);

            return Query(dp, "cnfg_SearchFieldExpressionTypes_SelectByName").FirstOrDefault();
        }

        #endregion

        /// <summary>
        /// Dapper splits each row at the PluginGUID column: the columns before it fill
        /// SearchFieldExpressionType, and that column onward fills
        /// SearchFieldExpressionTypeAssembly, which the lambda attaches as Assembly. Dapper buffers
        /// Query results by default, so every row is read before the connection is disposed.
        /// Subclasses can override this method to change how all reads and writes obtain rows.
        /// </summary>
        protected virtual IEnumerable<SearchFieldExpressionType> Query(DynamicParameters p, string procedureName)
        {
            using (SqlConnection con = GetSqlConnection())
            {
                return con.Query<SearchFieldExpressionType, SearchFieldExpressionTypeAssembly, SearchFieldExpressionType>(
                    procedureName,
                    (sfet, at) =>
                    {
                        sfet.Assembly = at;
                        return sfet;
                    }, param: p, splitOn: nameof(SearchFieldExpressionTypeAssembly.PluginGUID),
                    commandType: CommandType.StoredProcedure);
            }
        }
    }
}
