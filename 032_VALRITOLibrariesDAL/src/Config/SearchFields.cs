/*
 * Reads and writes search-field configuration through stored procedures called with Dapper,
 * returning SearchField objects with their expressions, expression types, data type, operators and
 * message types attached. Every read goes through Query, which folds the flat rows of a joined
 * result set back into one object per search field. Insert and Update write the search field row,
 * then sync its expressions and links through the SearchFieldExpressions and SearchFieldLinks
 * accessors inside one TransactionScope. They then re-read the field with SelectById so callers
 * get the stored state. Child accessors are built on demand from the connectionString and
 * currentUser held by the base class.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Comparers;
using VALRITO.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    public class SearchFields : DataAccess
    {
        /// <summary>
        /// Both values are kept by the base class and reused to build the child expression and link
        /// accessors during Insert and Update.
        /// </summary>
        public SearchFields(string connectionString, string currentUser) : base(connectionString, currentUser) { }

        public IList<SearchField> SelectForMessageType(MessageType messageType)
        {
            // Requires MessageTypeId to hold a value; the lookup itself is delegated to the id
            // overload.
            return SelectForMessageType(messageType.MessageTypeId.Value);
        }

        public IList<SearchField> SelectForMessageType(int messageTypeId)
        {
            var sqlParams = new DynamicParameters();
            sqlParams.Add("@messageTypeId", messageTypeId);

            var searchFields = Query(sqlParams, "cnfg_SearchFields_SelectForMessageType");
            return searchFields.ToList();
        }

        public IList<SearchField> SelectForMessageType(int messageTypeId, bool includeDeleted)
        {
            var sqlParams = new DynamicParameters();
            sqlParams.Add("@messageTypeId", messageTypeId);
            sqlParams.Add("@includeDeleted", includeDeleted);

            var searchFields = Query(sqlParams, "cnfg_SearchFields_SelectForMessageType");
            return searchFields.ToList();
        }

        public IList<SearchField> SelectAll(bool includeDeleted)
        {
            var sqlParams = new DynamicParameters();
            sqlParams.Add("@includeDeleted", includeDeleted);

            var searchFields = Query(sqlParams, "cnfg_SearchFields_SelectAll");
            return searchFields.ToList();
        }

        public List<SearchField> SelectAllByMessageViewId(int logViewId)
        {
            var sqlParams = new DynamicParameters();
            sqlParams.Add("@messageViewId", logViewId);

            var searchFields = Query(sqlParams, "cnfg_SearchFields_SelectAllByMessageViewId");
            return searchFields.ToList();
        }

        /// <summary>
        /// Paged overload of the same procedure; the optional filters are added only when given, so
        /// the procedure's defaults apply otherwise. The filter uses IsNullOrEmpty while orderBy
        /// uses IsNullOrWhiteSpace: a filter of " " is sent to the procedure, an orderBy of " " is
        /// not.
        /// </summary>
        public List<SearchField> SelectAll(bool includeDeleted, int numberOfItems, int page, String filter = "", int? searchFieldDataTypeId = null, string orderBy = "")
        {
            var sqlParams = new DynamicParameters();
            sqlParams.Add("@includeDeleted", includeDeleted);
            sqlParams.Add("@numberOfItems", numberOfItems);
            sqlParams.Add("@page", page);

            if (!String.IsNullOrEmpty(filter))
            {
                sqlParams.Add("@filter", filter);
            }
            if (searchFieldDataTypeId != null)
            {
                sqlParams.Add("@searchFieldDataTypeId", searchFieldDataTypeId.Value);
            }
            if (!String.IsNullOrWhiteSpace(orderBy))
            {
                sqlParams.Add("@orderBy", orderBy);
            }

            var searchFields = Query(sqlParams, "cnfg_SearchFields_SelectAll");
            return searchFields.ToList();
        }

        /// <summary>
        /// Takes the same filter and data-type parameters as the paged SelectAll, without paging or
        /// ordering, so it counts the set that SelectAll pages through.
        /// </summary>
        public int CountAll(bool includeDeleted, string filter = "", int? searchFieldDataTypeId = null)
        {
            var sqlParams = new DynamicParameters();
            sqlParams.Add("@includeDeleted", includeDeleted);

            if (!String.IsNullOrEmpty(filter))
            {
                sqlParams.Add("@filter", filter);
            }
            if (searchFieldDataTypeId != null)
            {
                sqlParams.Add("@searchFieldDataTypeId", searchFieldDataTypeId.Value);
            }

            return Count(sqlParams, "cnfg_SearchFields_CountAll");
        }

        /// <summary>
        /// Only SearchFieldId is read from the argument; the user and correlation id go along for
        /// the procedure's own use.
        /// </summary>
        public virtual void Delete(SearchField searchField, Guid correlationId)
        {
            var sqlParams = new DynamicParameters();
            sqlParams.Add("@searchFieldId", searchField.SearchFieldId);
            sqlParams.Add("@domainUser", currentUser);
            sqlParams.Add("@correlationId", correlationId);

            // Required joins an ambient transaction if one exists; if Execute throws, Complete is
            // skipped and the scope rolls back on dispose.
            using (var ts = new TransactionScope(TransactionScopeOption.Required))
            {
                Execute(sqlParams, "cnfg_SearchFields_Delete");

                ts.Complete();
            }
        }

        /// <summary>
        /// The object returned by the insert procedure does not carry the caller's children, so the
        /// incoming expression and link lists are copied onto it before syncing. Passing null as
        /// the old lists makes every child count as new: each expression and each link is inserted.
        /// </summary>
        public SearchField Insert(SearchField searchField, Guid correlationId)
        {
            var sqlParams = new DynamicParameters();
            sqlParams.Add("@name",             searchField.Name);
            sqlParams.Add("@description",      searchField.Description);
            sqlParams.Add("@webSite",          searchField.WebSite);
            // SearchFieldDataType must be set on the incoming object; a null data type throws here
            // before anything is written.
            sqlParams.Add("@searchFieldDataTypeId", searchField.SearchFieldDataType.SearchFieldDataTypeId);
            sqlParams.Add("@domainUser",     currentUser);
            sqlParams.Add("@correlationId",  correlationId);

            SearchField newSearchField;
            using (var ts = new TransactionScope(TransactionScopeOption.Required))
            {
                newSearchField = Query(sqlParams, "cnfg_SearchFields_Insert").Single();

                newSearchField.SearchFieldExpressions = searchField.SearchFieldExpressions;
                InsertOrUpdateSearchFieldExpressionsInSearchField(newSearchField, null, correlationId);

                newSearchField.SearchFieldLinks = searchField.SearchFieldLinks;
                InsertOrUpdateSearchFieldLinksInSearchField(newSearchField, null, correlationId);

                ts.Complete();
            }

            // Re-read after the scope has completed, so the result holds the stored children and
            // lookups rather than the caller's input; it is null if the procedure returns no row.
            return SelectById(newSearchField.SearchFieldId.Value);
        }

        /// <summary>
        /// Replaces the field's row and reconciles its children: old children missing from the
        /// incoming object are deleted, the rest are inserted or updated, all in one transaction.
        /// </summary>
        public SearchField Update(SearchField searchField, Guid correlationId)
        {
            var sqlParams = new DynamicParameters();
            sqlParams.Add("@searchFieldId",    searchField.SearchFieldId);
            sqlParams.Add("@name",             searchField.Name);
            sqlParams.Add("@description",      searchField.Description);
            sqlParams.Add("@webSite",          searchField.WebSite);
            sqlParams.Add("@searchFieldDataTypeId", searchField.SearchFieldDataType.SearchFieldDataTypeId);
            sqlParams.Add("@isActive",           searchField.IsActive);
            sqlParams.Add("@isDeleted",          searchField.IsDeleted);
            sqlParams.Add("@domainUser",       currentUser);
            sqlParams.Add("@correlationId",    correlationId);

            using (var ts = new TransactionScope(TransactionScopeOption.Required))
            {
                var searchFieldExpressions = new SearchFieldExpressions(connectionString, currentUser);
                var searchFieldLinks = new SearchFieldLinks(connectionString, currentUser);

                // Snapshot the stored children before any write, so the later comparisons see the
                // state from before this update.
                List<SearchFieldExpression> oldSearchFieldExpressions = searchFieldExpressions.SelectForSearchField(searchField.SearchFieldId.Value);
                List<SearchFieldLink> oldSearchFieldLinks = searchFieldLinks.SelectAllBySearchFieldId(searchField.SearchFieldId.Value);

                var updatedSearchField = Query(sqlParams, "cnfg_SearchFields_Update").Single();

                // FIRST delete any missing expressions
                updatedSearchField.SearchFieldExpressions = searchField.SearchFieldExpressions;
                // Example: stored expressions A, B, C and incoming B, D. This deletes A and C, and
                // the next call updates B and inserts D.
                DeleteSearchFieldExpressionsInSearchField(updatedSearchField, oldSearchFieldExpressions, correlationId);

                InsertOrUpdateSearchFieldExpressionsInSearchField(updatedSearchField, oldSearchFieldExpressions, correlationId);

                updatedSearchField.SearchFieldLinks = searchField.SearchFieldLinks;
                // This call may replace a null incoming link list with an empty one, which then
                // makes the insert/update step return at once.
                DeleteSearchFieldLinksInSearchField(updatedSearchField, oldSearchFieldLinks, correlationId);

                InsertOrUpdateSearchFieldLinksInSearchField(updatedSearchField, oldSearchFieldLinks, correlationId);

                ts.Complete();
            }

            // Read back by the incoming id, outside the completed scope.
            return SelectById(searchField.SearchFieldId.Value);
        }

        private void DeleteSearchFieldExpressionsInSearchField(SearchField searchField, List<SearchFieldExpression> oldSearchFieldExpressions, Guid correlationId)
        {
            // compares based wholly on the Id field of the expression
            var searchFieldExpressionsToDelete = oldSearchFieldExpressions.Except(searchField.SearchFieldExpressions ?? Enumerable.Empty<SearchFieldExpression>(), new SearchFieldExpressionComparer()).ToList();
            // Each Delete runs inside the TransactionScope opened by Update.
            var searchFieldExpressions = new SearchFieldExpressions(connectionString, currentUser);
            foreach (var sfe in searchFieldExpressionsToDelete)
            {
                searchFieldExpressions.Delete(sfe, correlationId);
            }
        }

        private void InsertOrUpdateSearchFieldExpressionsInSearchField(SearchField searchField, List<SearchFieldExpression> oldSearchFieldExpressions, Guid correlationId)
        {
            // If the new search field contains no Expressions, we have no need to insert/update anything
            if ((searchField.SearchFieldExpressions == null || searchField.SearchFieldExpressions.Count == 0))
            {
                return;
            }

            // If the old search field contains no expressions, we need to create an empty collection to compare against
            if (oldSearchFieldExpressions == null)
            {
                // With an empty list every incoming expression fails the Contains check below and
                // is inserted; Insert relies on this by passing null.
                oldSearchFieldExpressions = new List<SearchFieldExpression>();
            }

            var searchFieldExpressions = new SearchFieldExpressions(connectionString, currentUser);

            // compares based wholly on the Id field of the expression
            var id_comparer = new SearchFieldExpressionComparer();

            foreach (var searchFieldExpression in searchField.SearchFieldExpressions)
            {
                // This Expression does not already exists in DB, so insert it
                if (!(oldSearchFieldExpressions.Contains(searchFieldExpression, id_comparer)))
                {
                    searchFieldExpressions.Insert(searchField.SearchFieldId.Value, searchFieldExpression, correlationId);
                }
                // OR does already exist in DB, so update it
                else
                {
                    var oldSearchFieldExpression = oldSearchFieldExpressions.Single(df => id_comparer.Equals(df, searchFieldExpression));

                    // Every matched expression is updated even when nothing changed, unlike links
                    // below, which are compared by data first.
                    searchFieldExpressions.Update(searchField.SearchFieldId.Value, searchFieldExpression, correlationId);
                }
            }
        }
        
        private void DeleteSearchFieldLinksInSearchField(SearchField searchField, List<SearchFieldLink> oldSearchFieldLinks, Guid correlationId)
        {
            // If the new search field contains no links
            if (searchField.SearchFieldLinks == null)
            {
                // Mutates the passed object: a null link list becomes empty, so every stored link
                // is then deleted.
                searchField.SearchFieldLinks = new List<SearchFieldLink>();
            }
            
            // Delete any links in the DB that contains a searchFieldLinkId not within the new search field, by marking them as deleted
            var searchFieldLinksToDelete = oldSearchFieldLinks.Except(searchField.SearchFieldLinks, new SearchFieldLink_Id_Comparer()).ToList();
            var searchFieldLinks = new SearchFieldLinks(connectionString, currentUser);
            foreach (var sfl in searchFieldLinksToDelete)
            {
                // The WithoutTransaction_ call runs inside the scope opened by Update.
                searchFieldLinks.WithoutTransaction_Delete(sfl, correlationId);
            }
        }

        private void InsertOrUpdateSearchFieldLinksInSearchField(SearchField searchField, List<SearchFieldLink> oldSearchFieldLinks, Guid correlationId)
        {
            // If the new search field contains noSearchFieldLinks, we have no need to insert/update anything
            if ((searchField.SearchFieldLinks == null || searchField.SearchFieldLinks.Count == 0))
            {
                return;
            }

            // If the old search field contains no links
            if (oldSearchFieldLinks == null)
            {
                oldSearchFieldLinks = new List<SearchFieldLink>();
            }

            var searchFieldLinks = new SearchFieldLinks(connectionString, currentUser);

            // Only compares id. At this depth only the Id is unique
            var id_comparer = new SearchFieldLink_Id_Comparer();

            // Here we need a compare based of all data. The Id is not unique at this level of the object
            var fromEntities_comparer = new SearchFieldLink_Data_Comparer();

            foreach (var searchFieldLink in searchField.SearchFieldLinks)
            {
                // SingleOrDefault throws if two stored links match the same incoming link under
                // the id comparer.
                var oldSearchFieldLink = oldSearchFieldLinks.SingleOrDefault(sfl => id_comparer.Equals(sfl, searchFieldLink));

                // This SearchFieldLink does not already exist in DB, so just insert it
                if (oldSearchFieldLink == null)
                {
                    // Sets SearchFieldId on the caller's link object, so links built before the
                    // field existed, as in Insert, end up attached to it.
                    searchFieldLink.SearchFieldId = searchField.SearchFieldId.Value;
                    searchFieldLinks.WithoutTransaction_Insert(searchFieldLink, correlationId);
                    continue;
                }

                // We don't want to update the database if there is no difference between the two links
                if (!fromEntities_comparer.Equals(oldSearchFieldLink, searchFieldLink))
                {
                    searchFieldLink.SearchFieldId = searchField.SearchFieldId.Value;
                    searchFieldLinks.WithoutTransaction_Update(searchFieldLink, correlationId);
                    continue;
                }                
            }

        }

        /// <summary>
        /// The true flag makes any call to this member a compile error.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public SearchField SelectByKey(int searchFieldId)
        {
            return SelectById(searchFieldId);
        }

        /// <summary>
        /// Calls the procedure named SelectByKey; when no row comes back the result is null.
        /// </summary>
        public SearchField SelectById(int searchFieldId)
        {
            var sqlParams = new DynamicParameters();
            sqlParams.Add("@searchFieldId", searchFieldId);

            var searchFields = Query(sqlParams, "cnfg_SearchFields_SelectByKey");
            return searchFields.FirstOrDefault();
        }

        /// <summary>
        /// Takes the first field the procedure returns for the name, or null when there is none.
        /// </summary>
        public SearchField SelectByName(String name)
        {
            var sqlParams = new DynamicParameters();
            sqlParams.Add("@name", name);

            var searchFields = Query(sqlParams, "cnfg_SearchFields_SelectByName");
            return searchFields.FirstOrDefault();
        }

        /// <summary>
        /// Dapper splits each row into seven objects at the splitOn columns and calls the lambda
        /// once per row; the lambda builds one SearchField per field id in searchFields. Rows for a
        /// field must be contiguous: a repeated id that is not the current field leaves the rows
        /// attached to whichever field was added last.
        /// </summary>
        protected virtual IEnumerable<SearchField> Query(DynamicParameters p, string procedureName)
        {
            SearchField currentSearchField = null;
            SearchFieldExpression currentSearchFieldExpression = null;
            var searchFields = new List<SearchField>();

            using (var cn = GetSqlConnection())
            {

                // Example: rows (F1,E1,M1), (F1,E1,M2), (F1,E2,M1), (F2,E3,null) give F1 with E1
                // [M1,M2] and E2 [M1], and F2 with E3 and no message types.
                cn.Query<SearchField, SearchFieldExpression, SearchFieldExpressionType, SearchFieldExpressionTypeAssembly, SearchFieldDataType, MathematicalOperator, MessageType, SearchField>(procedureName
                    , (sf, sfe, sfet, sfeta, sfdt, mo, mt) =>
                    {
                        // Add new SearchField if null OR searchFieldId is different
                        if (null == currentSearchField || !searchFields.Any(t => t.SearchFieldId == sf.SearchFieldId))
                        {
                            // Initialize
                            sf.SearchFieldExpressions = new System.Collections.ObjectModel.Collection<SearchFieldExpression>();
                            sf.MathematicalOperators = new System.Collections.ObjectModel.Collection<MathematicalOperator>();
                            searchFields.Add(sf);
                            // Data type is taken from the first row of each field only.
                            sf.SearchFieldDataType = sfdt;
                            currentSearchField = sf;
                        }

                        // Add new Expression to existing SearchField if SearchFieldExpressionId is different
                        if (sfe != null && !currentSearchField.SearchFieldExpressions.Any(c => c.SearchFieldExpressionId == sfe.SearchFieldExpressionId))
                        {
                            currentSearchField.SearchFieldExpressions.Add(sfe);
                            // Needed for plugin type handler factory
                            sfe.SearchFieldId = currentSearchField.SearchFieldId.Value;
                            // Initialize
                            sfe.MessageTypes = new List<MessageType>();
                            // Needed for message types
                            currentSearchFieldExpression = sfe;
                        }

                        // Add type to search field expressions and to type assembly
                        if (null != sfet)
                        {
                            // The type is set on this row's expression object, so a row with a
                            // type must also carry an expression.
                            sfe.SearchFieldExpressionType = sfet;
                        }
                        // The assembly is hung on this row's type, so a row with an assembly must
                        // also carry a type.
                        if (null != sfeta)
                        {
                            sfet.Assembly = sfeta;
                        }

                        // Add new MathematicalOperator if MathematicalOperatorId is different
                        if (mo != null && !currentSearchField.MathematicalOperators.Any(c => c.MathematicalOperatorId == mo.MathematicalOperatorId))
                        {
                            currentSearchField.MathematicalOperators.Add(mo);
                        }

                        // Add new message type to existing Expression if MessageTypeId is different
                        if (currentSearchFieldExpression != null && mt != null && !currentSearchFieldExpression.MessageTypes.Any(sfemt => sfemt.MessageTypeId == mt.MessageTypeId))
                        {
                            currentSearchFieldExpression.MessageTypes.Add(mt);
                        }

                        // The mapped result of cn.Query is discarded; the graph is collected in
                        // searchFields instead.
                        return currentSearchField;
                    }, p
                    , splitOn: "SearchFieldExpressionId,SearchFieldExpressionTypeId,PluginGuid,SearchFieldDataTypeId,MathematicalOperatorId,MessageTypeId"
                    , commandType: CommandType.StoredProcedure);
            };

            // The list is complete here because Query buffers by default, so the lambda has run
            // for every row before the call returns.
            return searchFields;
        }
    }

}
