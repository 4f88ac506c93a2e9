/*
 * Reads and writes message type configuration through stored procedures, each method building
 * Dapper DynamicParameters and running a named procedure on a connection from the DataAccess base.
 * Single-record and filtered reads go through the private Query helper. Paged list reads go
 * through QueryMultiSelect, using read methods that are built once per instance and then reused.
 * Writes pass the current user and a caller-supplied correlation id. Insert and Update run the
 * main procedure and the related custom field, custom metadata and stylesheet writes while one
 * TransactionScope is open, and commit only when Complete is reached.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    public class MessageTypes : DataAccess
    {
        public MessageTypes(string connectionString, string currentUser) : base(connectionString, currentUser) { }

        public int CreateIfNotExists(string name, int daysToKeepMessageEventsDefault, int daysToKeepMessageDataDefault, int daysToKeepMessageContextDefault, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@name", name);
            p.Add("@daysToKeepMessageEventsDefault", daysToKeepMessageEventsDefault);
            p.Add("@daysToKeepMessageDataDefault", daysToKeepMessageDataDefault);
            p.Add("@daysToKeepMessageContextDefault", daysToKeepMessageContextDefault);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // First throws InvalidOperationException if the procedure returns no rows, so the
            // procedure must return the id whether it created the row or found it.
            return QueryId(p, "cnfg_MessageTypes_CreateIfNotExists").First();
        }

        public List<MessageType> SelectAll(bool includeDeleted)
        {
            // Passes the same values the optional parameters of the other overload default to. It
            // exists so callers can pass only includeDeleted.
            return SelectAll(includeDeleted, -1, -1, "", null, "");
        }


        /// <summary>
        /// Built on the first call to GetDataToFetch and reused by every later SelectAll on this
        /// instance.
        /// </summary>
        private List<QueryMultiSelectData<MessageType>> _dataToFetch;
        private List<QueryMultiSelectData<MessageType>> GetDataToFetch()
        {
            if (_dataToFetch == null)
            {
                // Pairs MessageType rows with CustomMetaData rows.
                // DefaultReadMethod_CustomMetaDataFilterResult is passed as the method that reads
                // the result sets.
                _dataToFetch = MakeReadMethods<MessageType, CustomMetaData>(DefaultReadMethod_CustomMetaDataFilterResult<MessageType>);
            }
            return _dataToFetch;
        }

        public List<MessageType> SelectAll(bool includeDeleted, int numberOfItems = -1, int page = -1, string filter = "", List<CustomMetaDataFilter> customMetaDataFilters = null, string orderBy = "")
        {
            DynamicParameters p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(p, customMetaDataFilters, "customMetaDataFilters");
            // The key selector uses MessageTypeId.Value, so a returned row with a null id throws
            // InvalidOperationException.
            return QueryMultiSelect<MessageType>(p, "cnfg_MessageTypes_SelectAll", GetDataToFetch(), mt => mt.MessageTypeId.Value);
        }

        /// <summary>
        /// Takes the same filter and metadata filters as SelectAll but no paging or ordering, so it
        /// counts every matching row rather than one page.
        /// </summary>
        public int CountAll(bool includeDeleted, string filter = "", List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);
            p.Add("@filter", filter);
            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(p, customMetaDataFilters, "customMetaDataFilters");

            return Count(p, "cnfg_MessageTypes_CountAll");
        }

        /// <summary>
        /// ToList fills the list before the using block disposes the connection, so callers never
        /// read from a closed connection.
        /// </summary>
        private List<MessageType> Query(DynamicParameters p, string procedureName)
        {
            using (var conn = GetSqlConnection())
            {
                return conn.Query<MessageType>(
                    procedureName,
                    p,
                    commandType: CommandType.StoredProcedure
                    ).ToList();
            }
        }

        /// <summary>
        /// Same pattern as Query, but maps each returned row to a single int. It is used for
        /// procedures that return ids.
        /// </summary>
        private List<int> QueryId(DynamicParameters p, string procedureName)
        {
            using (var conn = GetSqlConnection())
            {
                return conn.Query<int>(
                    procedureName,
                    p,
                    commandType: CommandType.StoredProcedure
                    ).ToList();
            }
        }

        public List<MessageType> SelectByMessageViewId(int messageViewId, bool includeDeleted)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@messageViewId", messageViewId);
            p.Add("@includeDeleted", includeDeleted);

            return Query(p, "cnfg_MessageTypes_SelectByMessageViewId").ToList();
        }

        public List<MessageType> SelectByServiceId(int serviceId, bool includeDeleted)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@serviceId", serviceId);
            p.Add("@includeDeleted", includeDeleted);

            return Query(p, "cnfg_MessageTypes_SelectByServiceId").ToList();
        }

        /// <summary>
        /// The error flag makes any remaining call a compile error. The body forwards to
        /// SelectById.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public MessageType SelectByKey(int messageTypeId)
        {
            return SelectById(messageTypeId);
        }

        public MessageType SelectById(int messageTypeId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@messageTypeId", messageTypeId);

            // FirstOrDefault returns null when no row matches. It does not throw.
            return Query(p, "cnfg_MessageTypes_SelectByKey").FirstOrDefault();
        }

        public MessageType SelectByName(string name)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@messageTypeName", name);

            // Returns null for an unknown name. If the procedure returns several rows, only the
            // first is used.
            return Query(p, "cnfg_MessageTypes_SelectByName").FirstOrDefault();
        }

        /// <summary>
        /// Only MessageTypeId is read from the passed object. Its other properties have no effect.
        /// </summary>
        public void Delete(MessageType messageType, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@messageTypeId", messageType.MessageTypeId);

            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_MessageTypes_Delete");
        }

        public void Restore(MessageType messageType, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            // As with Delete, only the id, current user and correlation id are sent.
            p.Add("@messageTypeId", messageType.MessageTypeId);

            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_MessageTypes_Restore");
        }

        public MessageType Insert(MessageType messageType, Guid correlationId)
        {
            CustomFields cf = new CustomFields(connectionString, currentUser);
            CustomMetaDatas cmd = new CustomMetaDatas(connectionString, currentUser);
            Stylesheets ss = new Stylesheets(connectionString, currentUser);

            // Passing false leaves out the isActive and deleted parameters from the insert call.
            DynamicParameters p = CreateDefaultInsertUpdateParameters(messageType, correlationId, false);

            MessageType mt;

            using (var ts = new TransactionScope(TransactionScopeOption.Required))
            {
                // Single throws unless the procedure returns exactly one row. An exception here
                // leaves the scope without Complete.
                mt = Query(p, "cnfg_MessageTypes_Insert").Single();

                // Copies the new id onto the caller's object so the helper calls below can key
                // their rows to it.
                messageType.MessageTypeId = mt.MessageTypeId;
                // Passes null as the existing list because a newly inserted message type has no
                // custom fields yet.
                cf.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(messageType, null, correlationId);
                cmd.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(messageType, null, correlationId);
                ss.WithoutTransaction_AddStylesheetsToMessageType(messageType, correlationId);

                ts.Complete();
            }


            // Re-reads the record after the scope is disposed, so the returned object is a new
            // instance, not the caller's input.
            mt = SelectById(mt.MessageTypeId.Value);

            // Stylesheets are loaded only when the input had at least one. Otherwise the result
            // keeps whatever SelectById returned.
            if (messageType.Stylesheets != null && messageType.Stylesheets.Count() > 0)
            {
                mt.Stylesheets = ss.SelectAllForMessageTypeByKey(mt.MessageTypeId.Value).ToList();
            }

            return mt;
        }

        /// <summary>
        /// MessageTypeId.Value throws InvalidOperationException if the id is null, before any
        /// database work starts.
        /// </summary>
        public MessageType Update(MessageType messageType, Guid correlationId)
        {
            CustomFields cf = new CustomFields(connectionString, currentUser);
            CustomMetaDatas cmd = new CustomMetaDatas(connectionString, currentUser);
            Stylesheets ss = new Stylesheets(connectionString, currentUser);

            DynamicParameters p = CreateDefaultInsertUpdateParameters(messageType, correlationId);
            p.Add("@messageTypeId", messageType.MessageTypeId);

            using (var ts = new TransactionScope(TransactionScopeOption.Required))
            {
                // The current child rows are read before anything is deleted. The same lists go to
                // both the delete and the insert-or-update helpers.
                List<CustomField> existingCustomFields = cf.SelectByMessageTypeId(messageType.MessageTypeId.Value);
                List<CustomMetaData> existingCustomMetaDatas = cmd.SelectByMessageTypeId(messageType.MessageTypeId.Value);

                // Children are removed first, then the update runs, then children are written
                // again. All of this happens inside one scope, so a failure part-way leaves the
                // scope without Complete.
                cf.WithoutTransaction_DeleteCustomFieldsForIRepositoryItem(messageType, existingCustomFields, correlationId);
                cmd.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(messageType, existingCustomMetaDatas, correlationId);
                ss.WithoutTransaction_DeleteStylesheetsForMessageType(messageType, correlationId);
                // The returned row only has to exist: Single throws unless exactly one row comes
                // back, and the value is discarded.
                Query(p, "cnfg_MessageTypes_Update").Single();
                cf.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(messageType, existingCustomFields, correlationId);
                cmd.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(messageType, existingCustomMetaDatas, correlationId);
                ss.WithoutTransaction_AddStylesheetsToMessageType(messageType, correlationId);

                ts.Complete();
            }

            // Returns the caller's object as passed in. It is not re-read from the database,
            // unlike Insert.
            return messageType;
        }

        /// <summary>
        /// Applies the same retention values to every id in the array and returns the ids reported
        /// by the procedure.
        /// </summary>
        public List<int> UpdateRetentions(int[] ids, int? daysToKeepEvents, int? daysToKeepContext, int? daysToKeepBodies, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            // Sends the id array as a table-valued parameter named messageTypeIds.
            IdArrayTableType.AddIdTable(p, ids, "messageTypeIds");
            // A null value is sent as a database null. What that means for the stored setting is
            // up to the procedure.
            p.Add("@daysToKeepEvents", daysToKeepEvents);
            p.Add("@daysToKeepContext", daysToKeepContext);
            p.Add("@daysToKeepBodies", daysToKeepBodies);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);
            return QueryId(p, "cnfg_MessageTypes_UpdateRetentions").ToList();
        }

        /// <summary>
        /// Shared by Insert, which passes false, and Update, which uses the default true.
        /// </summary>
        private DynamicParameters CreateDefaultInsertUpdateParameters(MessageType messageType, Guid correlationId, bool includeIsActiveAndDeleted = true)
        {
            DynamicParameters p = GetDefaultInsertUpdateParameters(messageType, correlationId, includeIsActiveAndDeleted);

            if (messageType.DaysToKeepEvents != null)
                p.Add("@daysToKeepEvents", messageType.DaysToKeepEvents);
            else
                p.Add("@daysToKeepEvents", null);
            // DaysToKeepBodies is sent under the name @daysToKeepMessages, unlike
            // UpdateRetentions, which uses @daysToKeepBodies.
            if (messageType.DaysToKeepBodies != null)
                p.Add("@daysToKeepMessages", messageType.DaysToKeepBodies);
            else
                p.Add("@daysToKeepMessages", null);
            if (messageType.DaysToKeepContext != null)
                p.Add("@daysToKeepContext", messageType.DaysToKeepContext);
            else
                p.Add("@daysToKeepContext", null);

            // Each if/else adds its parameter in both branches, so all three retention parameters
            // are always present, either with a value or as null.
            return p;
        }

    }
}
