using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.DAL.Config
{
    /// <summary>
    /// DAL for a SearchFieldExpression.
    /// </summary>
    public class SearchFieldExpressions : DataAccess
    {
        /// <param name="connectionString">Connection string of the database to act upon.</param>
        /// <param name="currentUser">User currently interacting with GSIP - required for logging.</param>
        public SearchFieldExpressions(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Inserts the provided SearchFieldExpression.
        /// </summary>
        /// <param name="searchFieldId">The ID of the SearchField with which this new SearchFieldExpression is associated.</param>
        /// <param name="searchFieldExpression">The SearchFieldExpression to be inserted.</param>
        /// <param name="correlationId">Unique identifier for this Insert.</param>
        public SearchFieldExpression Insert(int searchFieldId, SearchFieldExpression searchFieldExpression, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@searchFieldId", searchFieldId);
            p.Add("@isGlobal", searchFieldExpression.IsGlobal);

            // Global expressions always have warnings suppressed, whatever the caller set.
            if (searchFieldExpression.IsGlobal)
            {
                p.Add("@suppressWarnings", true);
            }
            else
            {
                p.Add("@suppressWarnings", searchFieldExpression.SuppressWarnings);
            }

            p.Add("@searchFieldExpressionTypeId", searchFieldExpression.SearchFieldExpressionType.SearchFieldExpressionTypeId);
            p.Add("@expression", searchFieldExpression.Expression);
            p.Add("@description", searchFieldExpression.Description);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // Single throws unless the procedure returns exactly one expression.
            SearchFieldExpression newSearchFieldExpression = Query(p, "cnfg_SearchFieldExpressions_Insert").Single();

            // A global expression applies to every message type, so its stored link list is
            // emptied; the merge below then removes any existing links.
            if (!searchFieldExpression.IsGlobal)
            {
                newSearchFieldExpression.MessageTypes = searchFieldExpression.MessageTypes;
            }
            else
            {
                newSearchFieldExpression.MessageTypes = new List<MessageType>();
            }

            // The caller's object gets the new id; the new object's MessageTypes, including the
            // emptied list, are passed, so a global expression ends with no links.
            searchFieldExpression.SearchFieldExpressionId = newSearchFieldExpression.SearchFieldExpressionId;
            InsertOrDeleteMessageTypesInSearchFieldExpression(newSearchFieldExpression, correlationId);

            // Reloaded so the result carries the type, assembly and message types as stored.
            return SelectById(newSearchFieldExpression.SearchFieldExpressionId.Value);
        }

        /// <summary>
        /// Merge replaces the full set of links for the expression with the given ids: missing ids
        /// are removed, new ones added, and an empty list removes all.
        /// </summary>
        private void InsertOrDeleteMessageTypesInSearchFieldExpression(SearchFieldExpression searchFieldExpression, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@searchFieldExpressionId", searchFieldExpression.SearchFieldExpressionId);

            // MessageTypes that should be associated with this SearchFieldExpression
            p.AddIntTable(searchFieldExpression.MessageTypes.Select(mt => mt.MessageTypeId.Value).ToList(), "messageTypes");

            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using (SqlConnection cn = GetSqlConnection())
            {
                cn.Execute("cnfg_MessageTypesInSearchFieldExpression_Merge", p, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Updates the provided SearchFieldExpression.
        /// </summary>
        /// <param name="searchFieldId">The ID of the SearchField with which this new SearchFieldExpression is associated.</param>
        /// <param name="searchFieldExpression">The SearchFieldExpression to be updated.</param>
        /// <param name="correlationId">Unique identifier for this Update.</param>
        public SearchFieldExpression Update(int searchFieldId, SearchFieldExpression searchFieldExpression, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@searchFieldExpressionId", searchFieldExpression.SearchFieldExpressionId);
            p.Add("@searchFieldId", searchFieldId);
            p.Add("@isGlobal", searchFieldExpression.IsGlobal);

            if (searchFieldExpression.IsGlobal)
            {
                p.Add("@suppressWarnings", true);
            }
            else
            {
                p.Add("@suppressWarnings", searchFieldExpression.SuppressWarnings);
            }

            p.Add("@searchFieldExpressionTypeId", searchFieldExpression.SearchFieldExpressionType.SearchFieldExpressionTypeId);            
            p.Add("@expression", searchFieldExpression.Expression);
            p.Add("@description", searchFieldExpression.Description);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            SearchFieldExpression updatedSearchFieldExpression = Query(p, "cnfg_SearchFieldExpressions_Update").Single();

            // As in Insert, the updated object is merged, so a global expression always ends with
            // no message type links.
            if (!searchFieldExpression.IsGlobal)
            {
                updatedSearchFieldExpression.MessageTypes = searchFieldExpression.MessageTypes;
            }
            else
            {
                updatedSearchFieldExpression.MessageTypes = new List<MessageType>();
            }
            InsertOrDeleteMessageTypesInSearchFieldExpression(updatedSearchFieldExpression, correlationId);

            // Throws if SearchFieldExpressionId is null, though the update has already run by
            // then.
            return SelectById(searchFieldExpression.SearchFieldExpressionId.Value);
        }

        /// <summary>
        /// Sets the provided SearchFieldExpression IsActive property to false.
        /// </summary>
        /// <param name="searchFieldExpression">The SearchFieldExpression to be 'deleted'.</param>
        /// <param name="correlationId">Unique identifier for this Delete.</param>
        public void Delete(SearchFieldExpression searchFieldExpression, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            // Only marks the expression inactive; its message type links are left as they are.
            p.Add("@searchFieldExpressionId", searchFieldExpression.SearchFieldExpressionId.Value);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);           

            Execute(p, "cnfg_SearchFieldExpressions_Delete");
        }

        /// <summary>
        /// Gets the SearchFieldExpression associated with the provided SearchFieldExpressionId.
        /// </summary>
        /// <param name="searchFieldExpressionId">The ID of the SearchFieldExpression to be returned.</param>
        public SearchFieldExpression SelectById(int searchFieldExpressionId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@searchFieldExpressionId", searchFieldExpressionId);

            // Returns null when no row matches the id.
            return Query(p, "cnfg_SearchFieldExpressions_SelectById").FirstOrDefault();
        }

        /// <summary>
        /// Gets all SearchFieldExpression associated with the provided SearchFieldId.
        /// </summary>
        /// <param name="searchFieldId">The ID of the SearchField for which to return associated SearchFieldExpressions.</param>
        public List<SearchFieldExpression> SelectForSearchField(int searchFieldId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@searchFieldId", searchFieldId);

            return Query(p, "cnfg_SearchFieldExpressions_SelectAllBySearchFieldId");
        }

        /// <summary>
        /// Gets all SearchFieldExpression associated with the provided SearchFieldExpressionTypeId.
        /// </summary>
        /// <param name="searchFieldExpressionTypeId">The ID of the SearchFieldExpressionType for which to return associated SearchFieldExpressions.</param>
        public List<SearchFieldExpression> SelectForSearchFieldExpressionType(int searchFieldExpressionTypeId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@searchFieldExpressionTypeId", searchFieldExpressionTypeId);

            return Query(p, "cnfg_SearchFieldExpressions_SelectAllBySearchFieldExpressionTypeId");
        }

        /// <summary>
        /// Queries all SearchFieldExpressions that meet the conditions set provided in the 'parameters'.
        /// </summary>
        /// <param name="p">Dapper parameters.</param>
        /// <param name="procedureName">Stored procedure name.</param>
        protected virtual List<SearchFieldExpression> Query(DynamicParameters p, string procedureName)
        {
            SearchFieldExpression searchFieldExpression = null;
            List<SearchFieldExpression> searchFieldExpressions = new List<SearchFieldExpression>();

            using (SqlConnection cn = GetSqlConnection())
            {
                // splitOn must match the first column of each joined block in the procedure's
                // output, in this order: expression, type, assembly, message type.
                cn.Query<SearchFieldExpression, SearchFieldExpressionType, SearchFieldExpressionTypeAssembly, MessageType, SearchFieldExpression>
                        (
                            sql: procedureName,
                            map: (sfe, sfet, sfeta, mt) =>
                            {
                                // Rows arrive one per expression and message type, so the same
                                // expression repeats; a new object starts only when its id has not
                                // been seen, which relies on the procedure returning each
                                // expression's rows together.
                                if (searchFieldExpression == null || (searchFieldExpressions.All(t => t.SearchFieldExpressionId != sfe.SearchFieldExpressionId)))
                                {
                                    sfe.MessageTypes = new List<MessageType>();
                                    sfe.SearchFieldExpressionType = sfet;

                                    // With no expression type row the split object is null, so the
                                    // assembly is not attached.
                                    if (sfe.SearchFieldExpressionType != null)
                                    {
                                        sfe.SearchFieldExpressionType.Assembly = sfeta;
                                    }

                                    searchFieldExpressions.Add(sfe);

                                    searchFieldExpression = sfe;

                                }

                                if (searchFieldExpression != null)
                                {
                                    // An expression with no message types still yields one row
                                    // with a null message type, giving it an empty list rather
                                    // than a null entry.
                                    if (mt != null)
                                    {
                                        // The message type join can repeat a message type for one
                                        // expression, so duplicates by id are skipped.
                                        if (!searchFieldExpression.MessageTypes.Any(sfemt => sfemt.MessageTypeId == mt.MessageTypeId))
                                        {
                                            searchFieldExpression.MessageTypes.Add(mt);
                                        }
                                    }
                                }

                                // The returned objects from Dapper are discarded; the result is
                                // built in the captured list instead.
                                return searchFieldExpression;
                            },
                            param: p,
                            splitOn: "SearchFieldExpressionTypeId,PluginGuid,MessageTypeId",
                            commandType: CommandType.StoredProcedure
                        );
            }

            return searchFieldExpressions;
        }
    }
}
