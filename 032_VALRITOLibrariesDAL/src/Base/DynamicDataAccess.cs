/*
 * Generic data access for one configuration item type. QueryBuilder builds the SQL from the stored
 * ConfigItemType and the caller's filters, and Dapper runs it. Select hands the built SQL to a
 * callback that executes it and maps the rows to T. The derived delete class toggles the IsDeleted
 * flag inside an Audit.NET scope. That scope records each affected item's Id and flag before and
 * after, plus a readable comment.
 */
using Audit.Core;
using Audit.Core.Extensions;
using Dapper;
using Humanizer;
using VALRITO.Libraries.DAL.Helpers;
using VALRITO.Libraries.DAL.NAudit;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;
using VALRITO.Libraries.Model.Queries;
using VALRITO.Libraries.Model.Queries.Interfaces;
using VALRITO.Libraries.Model.Transfigures;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VALRITO.Libraries.DAL.Base
{
    /// <summary>
    /// T must derive from ConfigCreatedChangedItem. Dapper maps result columns onto T's properties
    /// by name.
    /// </summary>
    public class DynamicDataAccess<T> : DataAccess where T: ConfigCreatedChangedItem
    {
        /// <summary>
        /// Set once by the constructor. It is passed to every QueryBuilder call, so it decides what
        /// item type each query targets.
        /// </summary>
        protected ConfigItemTypes ConfigItemType { get; set; }
        protected DynamicDataAccess(string connectionString, string currentUser, ConfigItemTypes configItemType) :
            base(connectionString, currentUser)
        {
            this.ConfigItemType = configItemType;
        }

        /// <summary>
        /// Builds the select into a fresh QueryBuilder, then gives the callback the SQL text, the
        /// collected parameters and the ItemSelect. The callback does the execution and mapping, so
        /// the same query building can serve different ways of running it. Any exception is
        /// rethrown unchanged.
        /// </summary>
        internal List<T> SelectInternal(ItemSelect select, List<IQueryWhere> queryWhere, OrderedPagedResult limitResult, QueryCallback queryCallback)
        {

            QueryBuilder queryBuilder = new QueryBuilder(currentUser);
            queryBuilder.Select(ConfigItemType, select, queryWhere, limitResult);


            try
            {
                return queryCallback(queryBuilder.ToString(), queryBuilder.Parameters, select);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// A null queryWhere or limitResult is passed straight on to QueryBuilder. The ItemSelect
        /// is the default one for the configured item type.
        /// </summary>
        public List<T> Select(List<IQueryWhere> queryWhere = null, OrderedPagedResult limitResult = null)
        {
            ItemSelect select = new ItemSelect(ConfigItemType);

            return SelectInternal(select, queryWhere, limitResult, Single_Select);
        }

        public delegate List<T> QueryCallback(string sql, DynamicParameters dynamicParameters, ItemSelect select);

        /// <summary>
        /// Opens a new connection for each call and disposes it when done. The text command has a
        /// 300-second timeout and the rows are buffered into a list.
        /// </summary>
        private List<T> Single_Select(string sql, DynamicParameters p, ItemSelect select)
        {
            using (var conn = GetSqlConnection())
            {
                return conn.Query<T>(sql, p, commandTimeout: 300, commandType: CommandType.Text).ToList();
            }
        }

        /// <summary>
        /// Builds a count query for the same item type and filters, and runs it through
        /// CountRawQuery. Exceptions propagate unchanged.
        /// </summary>
        public int Count(List<IQueryWhere> queryWhere)
        {
            QueryBuilder queryBuilder = new QueryBuilder(currentUser);
            queryBuilder.Count(ConfigItemType, queryWhere);

            try
            {
                return CountRawQuery(queryBuilder.ToString(), queryBuilder.Parameters);
            }
            catch (Exception)
            {
                throw;
            }
        }

    }

    /// <summary>
    /// Adds soft delete and restore for item types that carry an IsDeleted flag.
    /// </summary>
    public class DynamicDataAccessDelete<T> : DynamicDataAccess<T> where T : ConfigDeletedItem
    {
        protected DynamicDataAccessDelete(string connectionString, string currentUser, ConfigItemTypes configItemType) :
            base(connectionString, currentUser, configItemType)
        {

        }
        public int Delete(List<IQueryWhere> queryWhere, Guid correlationId)
        {

            return SetIsDelete(queryWhere, correlationId, true);
        }

        public int Restore(List<IQueryWhere> queryWhere, Guid correlationId)
        {

            return SetIsDelete(queryWhere, correlationId, false);
        }

        /// <summary>
        /// Selects the items matching queryWhere and keeps only those whose flag is the opposite of
        /// the target, so only items that would change are audited. For example, Delete over three
        /// matches where one is already deleted leaves two items. If none remain, it returns 0 with
        /// no update and no audit.
        /// </summary>
        internal int SetIsDelete(List<IQueryWhere> queryWhere, Guid correlationId, bool isDeleted)
        {
            AuditingItem evAuditing = null;
            object values = null; 

            int counter = 0;

            List<ConfigDeletedItem> items = Select(queryWhere).Cast<ConfigDeletedItem>().Where(i => i.IsDeleted == !isDeleted).ToList();
            counter = items.Count;

            //put values into auditing item
            string itemName = ConfigItemType.Humanize().Transform(To.TitleCase);
            if (items.Count == 1)
            {


                // With exactly one item, the audit Before and After values are single anonymous
                // objects holding Id and IsDeleted.
                ConfigDeletedItem item = items.Single();

                evAuditing = new AuditingItem()
                {
                    Type = item?.GetType().GetFullTypeName() ?? nameof(Object),
                    Before = new
                    {
                        Id = item.GetItemId(),
                        IsDeleted = item.IsDeleted
                    }

                };




                values = new
                {
                    Id = item.GetItemId(),
                    IsDeleted = isDeleted
                };

            }
            else if (items.Count > 1)
            {

                // With several items, Before and After become parallel lists, one entry per item,
                // with the old flag and the new flag respectively.
                List<object> beforeObjects = new List<object>();
                List<object> afterObjects = new List<object>();

                foreach (ConfigDeletedItem deletedItem in items)
                {
                    beforeObjects.Add(new
                    {
                        Id = deletedItem.GetItemId(),
                        IsDeleted = deletedItem.IsDeleted
                    });

                    afterObjects.Add(new
                    {
                        Id = deletedItem.GetItemId(),
                        IsDeleted = isDeleted
                    });
                }


                // Here Type is the full name of the list's type, not of an item type.
                evAuditing = new AuditingItem()
                {
                    Type = items?.GetType().GetFullTypeName() ?? nameof(Object),
                    Before = beforeObjects
                };


                values = afterObjects;


            }
            else
            {
                return 0;
            }



            //create audit
            using (var scope = AuditScope.Create(new Audit.Core.AuditScopeOptions
            {
                AuditEvent = new CorrelatedAuditEvent(correlationId, evAuditing)
                {
                    EventType = $"{ConfigItemType}:Update"
                },
                DataProvider = new GallerelLogAuditsDataProvider(connectionString, currentUser)
            }))
            {
                // The update is built again from queryWhere and isDeleted, not from the ids
                // gathered above.
                QueryBuilder queryBuilder = new QueryBuilder(currentUser);
                queryBuilder.SetIsDelete(ConfigItemType, queryWhere, isDeleted);

                try
                {
                    // After is set only when the update succeeds. The comment is singular when
                    // exactly one item was selected; otherwise it quantifies by the affected rows,
                    // for example "3 Virtual Views was deleted".
                    int rows = ExecuteRawAndCount(queryBuilder.ToString(), queryBuilder.Parameters);
                    ((CorrelatedAuditEvent)scope.Event).Item.After = values;
                    scope.Comment($"{(counter == 1 ? itemName : itemName.ToQuantity(rows))} was {(isDeleted == true ? "deleted" : "restored")}");
                    return rows;
                }
                catch (Exception ex)
                {
                    // On failure the count comes from the selected items, since no row count
                    // exists yet. The event is marked with the Failures audit level and the
                    // exception is rethrown, so the scope is disposed as it propagates.
                    scope.Comment($"Failed to set {(counter == 1 ? itemName : itemName.ToQuantity(counter))} as {(isDeleted == true ? "deleted" : "restored")}");
                    scope.Comment($"Error: { ex.Message}");
                    scope.SetCustomField("LogAuditLevel", Model.Log.LogAuditLevel.Failures);
                    throw;
                }

            }
        }
    }
}
