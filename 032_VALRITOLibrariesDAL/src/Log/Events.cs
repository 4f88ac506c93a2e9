/*
 * Wraps the log-event stored procedures behind one data-access class built from a connection
 * string and the current user, which is sent to several procedures as @domainUser or @user. Most
 * methods fill Dapper DynamicParameters and hand them, with a procedure name, to the inherited
 * Count, Execute or ExecuteWithLongTimeout helpers. SelectNumberOfUnprocessed and
 * CopyTrackedEvents build their SqlCommand directly instead. Every procedure is told which log
 * database to act on through the @logServerName and @logDatabaseName values rather than through
 * the connection itself. Calls are independent of one another and need no set order; the methods
 * keep no state between calls beyond the constructor values.
 */
using Dapper;
using Humanizer;
using VALRITO.Libraries.Common.Sql;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model;
using VALRITO.Libraries.Model.Api.v1_0;
using VALRITO.Libraries.Model.BizTalkLogAgent;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Model.Log.MessageProcessing;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Log
{
    /// <seealso cref="VALRITO.Libraries.DAL.Base.DataAccess" />
    public class Events : Base.DataAccess
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Events" /> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="currentUser">The current user.</param>
        public Events(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Reindex contents.
        /// </summary>
        /// <param name="messageTypeId">The message type identifier.</param>
        /// <param name="logDatabase">The log database.</param>
        /// <param name="fromDate">From date.</param>
        /// <param name="toDate">To date.</param>
        /// <param name="correlationId"></param>
        /// <returns>System.Int32.</returns>
        public int ReindexMessageType(int messageTypeId, LogDatabase logDatabase, DateTime? fromDate, DateTime? toDate, Guid correlationId)
        {
            // Declared outside the try so the count can be returned after the catch, which always
            // rethrows.
            int result;
            try
            {
                var p = new DynamicParameters();
                p.Add("@messageTypeId", messageTypeId, DbType.Int32);
                p.Add("@logServerName", logDatabase.Server, DbType.String);
                p.Add("@logDatabaseName", logDatabase.Database, DbType.String);

                // The date range is sent only when both ends are given; if just one is set,
                // neither is added and the procedure receives no range at all.
                if (fromDate != null && toDate != null)
                {
                    p.Add("@fromDateTime", fromDate);
                    p.Add("@toDateTime", toDate);
                }

                p.Add("@correlationId", correlationId);
                p.Add("@domainUser", this.currentUser);

                // The procedure's count comes back through the inherited Count helper, and this
                // method returns it unchanged.
                result = Count(p, "Log_Events_ReindexMessageType");
            }
            catch (Exception ex)
            {
                // Any failure, including one inside Count, is rethrown with the message type,
                // database and server added and the original exception kept as the inner
                // exception.
                throw new Exception(string.Format("Failed to reset processed state for messages of provided MessageTypeId '{0}' in IMLog database '{1} on database server '{2}'. \r\nException details: {3}", messageTypeId, logDatabase.Database, logDatabase.Server, ex.Message), ex);
            }

            return result;
        }

        /// <summary>
        /// Reindex single event.
        /// </summary>
        /// <param name="eventId">eventId</param>
        /// <param name="logDatabase">The log database.</param>
        /// <param name="correlationId"></param>
        /// <returns>System.Int32.</returns>
        /// <exception cref="System.Exception">Failed to reset the processed state for messages of provided EventId '{eventId}' in the Log database '{logDatabase.Database} on database server '{logDatabase.Server}'. \r\nException details: {ex.Message}</exception>
        public int ReindexEvent(Guid eventId, LogDatabase logDatabase, Guid correlationId)
        {
            int result;

            try
            {
                // Builds the same parameters as ReindexMessageType but keyed on a single event id,
                // and it has no date range.
                var p = new DynamicParameters();
                p.Add("@eventId", eventId, DbType.Guid);
                p.Add("@logServerName", logDatabase.Server, DbType.String);
                p.Add("@logDatabaseName", logDatabase.Database, DbType.String);
                p.Add("@correlationId", correlationId);
                p.Add("@domainUser", this.currentUser);

                result = Count(p, "Log_Events_ReindexEvent");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to reset the processed state for messages of provided EventId '{0}' in the Log database '{1} on database server '{2}'. \r\nException details: {3}", eventId, logDatabase.Database, logDatabase.Server, ex.Message), ex);
            }

            return result;
        }

        /// <summary>
        /// Deletes the events.
        /// </summary>
        /// <param name="eventItems">The event identifier.</param>
        /// <param name="correlationId"></param>
        /// <exception cref="System.Exception">Failed to remove events in Gallerel Log database '{logDatabase.Database}' on database server '{logDatabase.Server}'. \r\nException details: {ex.Message}</exception>
        public void DeleteEvents(List<EventItem> eventItems, Guid correlationId)
        {
            // A repository on the same connection string and user, used to turn each group's
            // LogDatabaseId into a server and database name.
            var logDatabaseRepository = new LogDatabases(connectionString, this.currentUser);

            // Kept outside the try so the catch can name the database that was being handled when
            // the failure happened. It is still null if the failure comes before the first lookup,
            // which is why the catch uses ?. on it.
            LogDatabase logDatabase = null;

            try
            {
                // Each database may have different set of log events, delete them by grouping them on logdatabase
                foreach (var eventItemGroupedOnLogDatabase in eventItems.GroupBy(e => e.LogDatabaseId))
                {
                    // One lookup and one procedure call per distinct LogDatabaseId. Events for
                    // databases A, A, B give two calls, the first carrying two ids. An empty list
                    // makes no calls at all.
                    logDatabase = logDatabaseRepository.SelectById(eventItemGroupedOnLogDatabase.Key);

                    var p = new DynamicParameters();

                    // Passes only the event ids of this group as a table-valued parameter named
                    // "events".
                    TableTypes.EventsTableType.AddEventsTable(p, eventItemGroupedOnLogDatabase.Select(e => e.EventId).ToList(), "events");
                    p.Add("@logServerName", logDatabase.Server);
                    p.Add("@logDatabaseName", logDatabase.Database);
                    p.Add("@correlationId", correlationId);
                    // Groups run one after another. If one fails, the groups already sent have
                    // been executed and the rest are not tried.
                    this.Execute(p, "Log_Events_DeleteEvents");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to remove events in Gallerel Log database '" + logDatabase?.Database + "' on database server '" + logDatabase?.Server + "'. \r\nException details: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Counts the unprocessed messages of the specified object type.
        /// </summary>
        /// <param name="messageTypeId">The message type identifier.</param>
        /// <param name="logDatabase">The log database.</param>
        /// <returns>N of unprocessed messages.</returns>
        /// <exception cref="Exception">Failed to count unprocessed messages in the specified Log Database: '{0}', using configuration database '{1}, on database server '{2}'. \r\nException details: {3}", currentLogDatabaseInstance, DatabaseName, DatabaseServerName, e.Message</exception>
        public virtual int SelectNumberOfUnprocessed(int messageTypeId, LogDatabase logDatabase)
        {
            try
            {
                // Plain SqlParameters are used here because the command is built with
                // GetSqlCommand and not run through the Dapper helpers.
                List<SqlParameter> p = new()
                {
                    new("@messageTypeId", messageTypeId),
                    new("@logServerName", logDatabase.Server),
                    new("@logDatabaseName", logDatabase.Database)
                };

                using SqlConnection c = GetSqlConnection();
                using var cmd = GetSqlCommand(c, @"[Log_Events_CountUnprocessed]", p);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // The procedure's first column of the first row is cast straight to int. A null or
                // non-int result makes the cast throw, and the catch below wraps that error.
                return (int)cmd.ExecuteScalar();
            }
            catch (Exception e)
            {
                // The log database is formatted through its ToString, next to the configuration
                // database and server names exposed by the base class.
                throw new Exception(string.Format("Failed to count unprocessed messages in the specified Log Database: '{0}', using configuration database '{1}, on database server '{2}'. \r\nException details: {3}", logDatabase, DatabaseName, DatabaseServerName, e.Message), e);
            }
        }

        /// <summary>
        /// Counts all.
        /// </summary>
        /// <param name="fromDateTime">From date time.</param>
        /// <param name="toDateTime">To date time.</param>
        /// <param name="logDatabase"></param>
        /// <returns>n of messages in period.</returns>
        public int CountAll(DateTime fromDateTime, DateTime toDateTime, LogDatabase logDatabase)
        {
            // Both ends of the period are required and are sent as given, with no check that
            // fromDateTime precedes toDateTime.
            DynamicParameters p = new();
            p.Add("@fromDateTime", fromDateTime);
            p.Add("@toDateTime", toDateTime);
            p.Add("@logServerName", logDatabase.Server);
            p.Add("@logDatabaseName", logDatabase.Database);

            return Count(p, "Log_Events_CountAll");
        }

        /// <summary>
        /// Upserts the processed Event. If the Event does not exists then insert it.
        /// </summary>
        /// <param name="eventToProcess">The eventToProcess.</param>
        /// <param name="defaultContextPropertyValues">The defaultContextPropertyValues.</param>
        public virtual void UpdateProcessedEvent(EventToProcess eventToProcess, Base.DefaultContextPropertyValues defaultContextPropertyValues)
        {
            DynamicParameters p = new();
            p.Add("@eventId", eventToProcess.EventId);
            p.Add("@interchangeId", eventToProcess.LocalInterchangeId);
            p.Add("@applicationInterchangeId", eventToProcess.ApplicationInterchangeId);
            p.Add("@endPointId", eventToProcess.EndPointId);
            p.Add("@logText", defaultContextPropertyValues.LogText);
            p.Add("@logStatusId", defaultContextPropertyValues.LogStatus);
            p.Add("@messageTypeId", defaultContextPropertyValues.MessageTypeId);
            p.Add("@processingState", (int)defaultContextPropertyValues.ProcessingState);
            p.Add("@processingServerName", defaultContextPropertyValues.ProcessingServerName);
            p.Add("@processName", defaultContextPropertyValues.ProcessName);
            p.Add("@processingModuleName", defaultContextPropertyValues.ProcessingModuleName);
            p.Add("@processingModuleType", defaultContextPropertyValues.ProcessingModuleType);
            p.Add("@processingTime", defaultContextPropertyValues.ProcessingTime);
            p.Add("@serviceInstanceActivityId", defaultContextPropertyValues.ServiceInstanceActivityId);
            p.Add("@totalSize", eventToProcess.TotalSize);
            // A null or empty body list both give 0 bodies, so the procedure never receives null
            // for this value.
            if (eventToProcess.BodiesToProcess != null && eventToProcess.BodiesToProcess.Count > 0)
            {
                p.Add("@numberOfMessageBodies", eventToProcess.BodiesToProcess.Count);
            }
            else
            {
                p.Add("@numberOfMessageBodies", 0);
            }

            p.Add("@eventDirection", eventToProcess.EventDirection);
            p.Add("@logServerName", eventToProcess.LogDatabase.Server);
            p.Add("@logdatabaseName", eventToProcess.LogDatabase.Database);
            p.Add("@domainUser", this.currentUser);

            // Whether the row is updated or inserted is up to Log_Events_UpdateProcessed; this
            // method only supplies the values.
            Execute(p, "Log_Events_UpdateProcessed");
        }

        /// <summary>
        /// Transfers the specified maximum n of copied event rows.
        /// </summary>
        /// <param name="maxNumberOfCopiedEventRows">The maximum n of copied event rows.</param>
        /// <param name="dateDiffUnit">Then unit of the dateDiff. Ex. 'DAY', see: http://msdn.microsoft.com/en-us/library/ms189794.aspx .</param>
        /// <param name="logAgentValueId">The log agent value identifier.</param>
        /// <param name="lastTrackedEvents">The last tracked events.</param>
        /// <param name="correlationId"></param>
        /// <returns>DTACopyTrackedEvents.</returns>
        public DTACopyTrackedEvents CopyTrackedEvents(int maxNumberOfCopiedEventRows, string dateDiffUnit, long logAgentValueId, DTACopyTrackedEvents lastTrackedEvents, Guid correlationId)
        {
            // Starts with default values, and these are what is returned if the procedure yields
            // no row with a non-null first column.
            var result = new DTACopyTrackedEvents();

            // The scope allows 15 minutes, longer than the 600-second command timeout, so the
            // command times out before the transaction does. A connection opened inside the scope
            // enlists in its ambient transaction.
            using (var scope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.FromMinutes(15)))
            {
                // Open sqlConnection
                using (var sqlConnection = GetSqlConnection())
                {
                    using (var command = new SqlCommand("Log_DTACopyTrackedEvents", sqlConnection))
                    {
                        command.CommandTimeout = 600; // 10 min
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@batchSize", maxNumberOfCopiedEventRows);
                        command.Parameters.AddWithValue("@dateDiffUnit", dateDiffUnit);
                        command.Parameters.AddWithValue("@logAgentValueId", logAgentValueId);
                        command.Parameters.AddWithValue("@correlationId", correlationId);

                        // The resume point is sent only when an earlier batch reported a non-zero
                        // sequence number. Otherwise the procedure starts with no last sequence
                        // number or date. When the sequence number is set, LastCreated must also
                        // have a value, or .Value throws.
                        if (lastTrackedEvents != null && lastTrackedEvents.LastServiceInstanceSequenceNo.HasValue && lastTrackedEvents.LastServiceInstanceSequenceNo.Value != 0)
                        {
                            command.Parameters.AddWithValue("@lastSeqNoForTrackedEvents", lastTrackedEvents.LastServiceInstanceSequenceNo.Value);
                            command.Parameters.AddWithValue("@lastDateTimeForTrackedEvents", lastTrackedEvents.LastCreated.Value);
                        }
                            
                        var reader = command.ExecuteReader();

                        // Every row is read. Rows whose first column is null are skipped, and if
                        // several rows qualify, the last one's values win.
                        while (reader.Read())
                        {
                            if (!reader.IsDBNull(0))
                            {
                                result.InsertedEvents = reader.GetInt32(0);
                                result.LastServiceInstanceSequenceNo = reader.GetNullableInt64(1);
                                result.LastCreated = reader.GetNullableDateTime(2);
                            }
                        }
                    }
                }

                // Marks the transaction for commit. If anything above throws, the scope is
                // disposed without Complete and the work is rolled back.
                scope.Complete();
            }

            // The caller can pass this result back as lastTrackedEvents on the next call, so the
            // following batch continues from the sequence number and date reported here.
            return result;
        }

        /// <summary>
        /// Inserts the row and return the USER_TRACKED_CONTEXT_HAS_PROPERTIES_ID.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <returns>System.Nullable&lt;Guid&gt;.</returns>
        public Guid? Insert(Event e)
        {
            DynamicParameters p = new();
            p.Add("@logDateTime", e.LogDateTime, DbType.DateTimeOffset);
            p.Add("@agentSourceId", e.AgentSourceId);
            p.Add("@EventNumber", e.EventNumber);
            p.Add("@logText", e.LogText);
            p.Add("@logStatusId", e.LogStatusId);
            p.Add("@receiptStatusId", e.ReceiptStatusId);
            p.Add("@serviceInstanceActivityId", e.ServiceInstanceActivityId);
            p.Add("@serviceInstanceSequenceNo", e.SequenceNo);
            p.Add("@processingMachineName", e.ProcessingMachineName);
            p.Add("@processName", e.ProcessName);
            p.Add("@processingModuleName", e.ProcessingModuleName);
            p.Add("@processingModuleType", e.ProcessingModuleType);

            // Nullable values are unwrapped when present and otherwise sent as an explicit null,
            // so the procedure receives every parameter.
            if (e.ProcessingTime.HasValue)
            {
                p.Add("@processingTime", e.ProcessingTime);
            }
            else
            {
                p.Add("@processingTime", null);
            }

            p.Add("@applicationInterchangeId", e.ApplicationInterchangeId);

            if (e.LocalInterchangeId.HasValue)
            {
                p.Add("@localInterchangeId", e.LocalInterchangeId.Value);
            }
            else
            {
                p.Add("@localInterchangeId", null);
            }

            p.Add("@endPointURI", e.EndpointUri);
            p.Add("@endPointName", e.EndpointName);
            p.Add("@endPointDirection", e.EndpointDirection);
            p.Add("@endPointId", e.EndpointId);

            if (e.EventDirection.HasValue)
            {
                p.Add("@eventDirection", e.EventDirection.Value);
            }
            else
            {
                p.Add("@eventDirection", null);
            }

            if (e.MessageGuid.HasValue)
            {
                p.Add("@messageGuid", e.MessageGuid.Value);
            }
            else
            {
                p.Add("@messageGuid", null);
            }

            // Unlike the other nullable fields, a missing body count leaves this parameter out
            // entirely instead of sending null.
            if (e.NumberOfMessageBodies.HasValue)
            {
                p.Add("@numberOfMessageBodies", e.NumberOfMessageBodies.Value);
            }

            if (e.Size.HasValue)
            {
                p.Add("@size", e.Size.Value);
            }
            else
            {
                p.Add("@size", null);
            }

            p.Add("@processingState", e.ProcessingState);
            p.Add("@originalMessageTypeName", e.OriginalMessageTypeName);
            p.Add("@user", this.currentUser);

            // Returns the first value of the procedure's result set, or null when the result set
            // is empty.
            using (var con = GetSqlConnection())
                return con.Query<Guid?>("Log_Events_Insert", p, commandType: CommandType.StoredProcedure).FirstOrDefault();
        }

        /// <summary>
        /// Deletes the old events and data in LogDB.Log_MessageData.
        /// </summary>
        /// <param name="logServerName">Name of the log server.</param>
        /// <param name="logDatabaseName"></param>
        /// <param name="correlationId"></param>
        public virtual void DeleteOldEventsAndData(string logServerName, string logDatabaseName, Guid correlationId)
        {
            // Only the target database and correlation id are passed. The long-timeout helper runs
            // the procedure, which decides itself which events and data count as old.
            DynamicParameters p = new();
            p.Add("@logServerName", logServerName);
            p.Add("@logDatabaseName", logDatabaseName);
            p.Add("@correlationId", correlationId);

            ExecuteWithLongTimeout(p, "Log_MessageData_DeleteOldEventsAndData");
        }

        /// <summary>
        /// Deletes the old events with no data and context.
        /// </summary>
        /// <param name="logServerName">Name of the log server.</param>
        /// <param name="logDatabaseName"></param>
        /// <param name="lastDateTimeForTrackedBizTalk">The last date time for tracked bizTalk.</param>
        /// <param name="correlationId"></param>
        public void DeleteOldEventsWithNoDataAndContext(string logServerName, string logDatabaseName, List<LastDateTimeForTracked> lastDateTimeForTrackedBizTalk, Guid correlationId)
        {
            DynamicParameters p = new();
            p.Add("@logServerName", logServerName);
            p.Add("@logDatabaseName", logDatabaseName);
            p.Add("@correlationId", correlationId);
            // Collects the agent ids that received their own cut-off, so that every other agent
            // can be kept under the general date rule.
            var logAgentValueIds = new List<string>();
            var sb = new StringBuilder();

            if (lastDateTimeForTrackedBizTalk != null && lastDateTimeForTrackedBizTalk.Count > 0)
            {
                foreach (var bizTalk in lastDateTimeForTrackedBizTalk)
                {
                    // An entry whose minimum date is null is skipped completely. Its agent then
                    // falls under the general @dateDiff condition, just like agents not in the
                    // list.
                    var originalDate = bizTalk.GetMinDateTime();

                    if (originalDate != null)
                    {
                        // Each agent's cut-off is moved ten minutes before its minimum tracked
                        // date. It is written with the invariant "u" sortable format so the
                        // literal does not depend on the current culture.
                        var minusTenMinutesDate = originalDate.Value.AddMinutes(-10D);

                        if (sb.Length > 0)
                        {
                            sb.Append(" OR ");
                        }

                        // Each agent adds one condition to an OR chain. The agent id and cut-off
                        // are placed into the text itself rather than passed as parameters.
                        sb.Append(string.Format("(E.[AgentSourceId] = {0} AND E.[LogDateTime] < '{1}')", bizTalk.LogAgentValueId, minusTenMinutesDate.ToString("u", CultureInfo.InvariantCulture)));
                        logAgentValueIds.Add(bizTalk.LogAgentValueId.ToString());
                    }
                }
            }

            // For agents 5 and 7 the result is "AND ((E.[AgentSourceId] = 5 AND E.[LogDateTime] <
            // 'c5') OR (E.[AgentSourceId] = 7 AND E.[LogDateTime] < 'c7') OR (E.[AgentSourceId]
            // NOT IN (5,7) AND E.[LogDateTime] < @dateDiff))", where c5 and c7 are their cut-offs.
            // With no usable entries it is just "AND E.[LogDateTime] < @dateDiff".
            var where = new StringBuilder();

            // This check guards the Aggregate call, which throws on an empty list. It also makes
            // sure the opening parentheses and the closing "))" are always added together.
            if (logAgentValueIds.Count > 0)
            {
                where.Append(string.Format("AND ({0} OR (E.[AgentSourceId] NOT IN ({1}) ", sb, logAgentValueIds.Aggregate((a, b) => a + "," + b)));
            }

            where.Append("AND E.[LogDateTime] < " + $"@dateDiff");

            if (logAgentValueIds.Count > 0)
            {
                where.Append("))");
            }

            // The finished clause is passed to the procedure as text. @dateDiff stays as literal
            // text in it, and no value for it is added here.
            p.Add("@where", where.ToString());

            var spName = @"Log_MessageData_DeleteOldEventsWithNoDataAndContext";

            try
            {
                ExecuteWithLongTimeout(p, spName);
            }
            catch (Exception e2)
            {
                // The full where clause is placed in the message so a failing procedure call can
                // be matched to the exact conditions it was given.
                throw new Exception("There is a problem to execute SP: '" + spName + "'. Where clause: '" + where.ToString() + "'", e2);
            }
        }

        /// <summary>
        /// Delete LogDb.Log_MessageData.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <param name="database"></param>
        /// <param name="correlationId"></param>
        public void DeleteDuplicatedDataAndContext(string server, string database, Guid correlationId)
        {
            // Only the target database and correlation id are passed. The long-timeout helper runs
            // the procedure, which decides itself which duplicated data and context are removed.
            DynamicParameters p = new();
            p.Add("@logServerName", server);
            p.Add("@logDatabaseName", database);
            p.Add("@correlationId", correlationId);

            ExecuteWithLongTimeout(p, "Log_MessageData_DeleteDuplicatedDataAndContext");
        }
    }
}
