/*
 * Reads and writes search field link records through stored procedures. Each public write opens a
 * TransactionScope with Required, calls its internal WithoutTransaction_ counterpart and then
 * completes the scope. As a result, the call joins an ambient transaction if one exists and
 * otherwise commits on its own. The internal variants open no scope, so code elsewhere in the
 * assembly can call them inside a scope it already holds. Insert and Update share the parameters
 * built by CreateDefaultParameters and differ only in the key they add.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    public class SearchFieldLinks : DataAccess
    {
        public SearchFieldLinks(string connectionString
            , string currentUser)
            : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Returns null when no link has that id.
        /// </summary>
        public SearchFieldLink SelectById(int searchFieldLinkId)
        {
            var dp = new DynamicParameters();
            dp.Add("@searchFieldLinkId", searchFieldLinkId);
            return Query(dp, "cnfg_SearchFieldLinks_SelectById").FirstOrDefault();
        }

        /// <summary>
        /// Returns an empty list, not null, when the search field has no links.
        /// </summary>
        public List<SearchFieldLink> SelectAllBySearchFieldId(int searchFieldId)
        {
            var dp = new DynamicParameters();
            dp.Add("@SearchFieldId", searchFieldId);
            return Query(dp, "cnfg_SearchFieldLinks_SelectAllBySearchFieldId");
        }

        public SearchFieldLink Insert(SearchFieldLink searchFieldLink, Guid correlationId)
        {
            using (TransactionScope tranScope = new TransactionScope(TransactionScopeOption.Required))
            {
                SearchFieldLink retSearchFieldLink = WithoutTransaction_Insert(searchFieldLink, correlationId);

                tranScope.Complete();
                // Returning inside the using still disposes the scope after Complete, so the
                // insert commits or joins the ambient transaction.
                return retSearchFieldLink;
            }
        }

        internal SearchFieldLink WithoutTransaction_Insert(SearchFieldLink searchFieldLink, Guid correlationId)
        {
            DynamicParameters dp = CreateDefaultParameters(searchFieldLink, correlationId);

            dp.Add("@searchFieldId", searchFieldLink.SearchFieldId);

            // Single throws when the procedure returns zero rows or more than one, so a failed
            // insert raises an exception instead of returning null.
            return Query(dp, "cnfg_SearchFieldLinks_Insert").Single();
        }

        public void Delete(SearchFieldLink searchFieldLink, Guid correlationId)
        {
            using (TransactionScope tranScope = new TransactionScope(TransactionScopeOption.Required))
            {
                WithoutTransaction_Delete(searchFieldLink, correlationId);
                //Commit transaction
                tranScope.Complete();
            }
        }

        /// <summary>
        /// Only the link id, user and correlation id are sent; Execute comes from the DataAccess
        /// base class.
        /// </summary>
        internal void WithoutTransaction_Delete(SearchFieldLink searchFieldLink, Guid correlationId)
        {
            DynamicParameters dp = new DynamicParameters();
            dp.Add("@searchFieldLinkId", searchFieldLink.SearchFieldLinkId);
            dp.Add("@domainUser", currentUser);
            dp.Add("@correlationId", correlationId);

            Execute(dp, "cnfg_SearchFieldLinks_Delete");
        }

        public SearchFieldLink Update(SearchFieldLink searchFieldLink, Guid correlationId)
        {
            using (TransactionScope tranScope = new TransactionScope(TransactionScopeOption.Required))
            {
                SearchFieldLink retSearchFieldLink = WithoutTransaction_Update(searchFieldLink, correlationId);
                //Commit transaction
                tranScope.Complete();
                return retSearchFieldLink;
            }
        }

        internal SearchFieldLink WithoutTransaction_Update(SearchFieldLink searchFieldLink, Guid correlationId)
        {
            DynamicParameters dp = CreateDefaultParameters(searchFieldLink, correlationId);
            // Update adds the link id but not @searchFieldId, so the link's search field is not
            // sent with an update.
            dp.Add("@searchFieldLinkId", searchFieldLink.SearchFieldLinkId);

            return Query(dp, "cnfg_SearchFieldLinks_Update").Single();
        }

        #region << Private Functions >>
        /// <summary>
        /// ToList inside the using reads every row before the connection is disposed.
        /// </summary>
        private List<SearchFieldLink> Query(DynamicParameters p, string procedureName)
        {
            using (SqlConnection con = GetSqlConnection())
            {
                return con.Query<SearchFieldLink>(procedureName, param: p, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Name, web site, description and isActive are read through casts to StandardItem and
        /// ConfigActiveDeletedItem, so the members of those types supply the values.
        /// </summary>
        private DynamicParameters CreateDefaultParameters(SearchFieldLink searchFieldLink, Guid correlationId)
        {
            DynamicParameters dp = new DynamicParameters();
            dp.Add("@name", ((StandardItem)searchFieldLink).Name);
            dp.Add("@webSite", ((StandardItem)searchFieldLink).WebSite);
            dp.Add("@description", ((StandardItem)searchFieldLink).Description);
            dp.Add("@order", searchFieldLink.Order);
            dp.Add("@isActive", ((ConfigActiveDeletedItem)searchFieldLink).IsActive);
            dp.Add("@domainUser", currentUser);
            dp.Add("@correlationId", correlationId);

            return dp;
        }
        #endregion
    }
}
