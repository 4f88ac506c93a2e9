/*
 * Reads and writes message log data through stored procedures. It fetches a message's context or
 * body bytes, batches of events with their headers, context and bodies, and a fragmented flag, and
 * it inserts and updates body rows. Most reads build SqlParameters naming the log server and
 * database, open a connection from the base class, and wrap any failure in a new exception that
 * keeps the original as InnerException. Tracked-data copying takes two steps: Query runs outside
 * any ambient transaction and fills a DataTable, then InsertTrackedData writes that table back
 * inside a required transaction. InsertTrackedData returns the row count and the newest insertion
 * time, and CreateParameterLastDateTimeForTrackedData turns that time into the resume parameter
 * when the result is passed back in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Common;
using Dapper;
using VALRITO.Libraries.Common.Sql;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Model.Log.MessageProcessing;
using VALRITO.Libraries.Model.BizTalkLogAgent;
using System.Transactions;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.DAL.Log
{
    /// <summary>
    /// Builds on DataAccess for connections, commands and the Execute helper. The SqlClient reads
    /// here open and dispose their own connection on each call.
    /// </summary>
    public class MessageData : DataAccess
    {
        public MessageData(string connectionString, string currentUser) : base(connectionString, currentUser) { }

        public DateTimeOffset SelectLastFromBizTalk(long logAgentValueId)
        {
            return DateTimeOffset.MinValue;
        }

        /// <summary>
        /// Reads only the first row returned. isCompressed is set to false before anything else, so
        /// the out parameter has a value on every path that returns, including a NULL context and
        /// no rows at all.
        /// </summary>
        public byte[] SelectMessageContext(Guid messageGUID, LogDatabase logDatabase, out bool isCompressed)
        {
            try
            {
                isCompressed = false;
                List<SqlParameter> parameters = new List<SqlParameter>
                {
                    new SqlParameter { ParameterName = "@messageGUID", SqlDbType = SqlDbType.UniqueIdentifier, Value = messageGUID },
                    new SqlParameter { ParameterName = "@logServerName", SqlDbType = SqlDbType.VarChar, Value = logDatabase.Server },
                    new SqlParameter { ParameterName = "@logdatabaseName", SqlDbType = SqlDbType.VarChar, Value = logDatabase.Database }
                };

                using (SqlConnection cn = GetSqlConnection())
                {
                    using (SqlCommand cmd = GetSqlCommand(cn, "Log_MessageData_SelectMessage", parameters))
                    {
                        var reader = cmd.ExecuteReader();

                        while (reader.Read())
                        {
                            // The check covers both a missing value and a database NULL. Returning
                            // here leaves isCompressed false, so a null result never claims to be
                            // compressed.
                            if(reader["MESSAGECONTEXT"] == null || reader["MESSAGECONTEXT"] == DBNull.Value)
                            {
                                return null;
                            }

                            // The cast assumes IsCompressed is not NULL whenever a context is
                            // stored in the same row.
                            isCompressed = (bool)reader["IsCompressed"];

                            return (byte[])reader["MESSAGECONTEXT"];
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                // The new exception adds the message id, database and server to its text and keeps
                // the original error as InnerException for diagnosis.
                throw new Exception(string.Format("Failed to get message with id '{0}' from log database {1} on database server{2}.", messageGUID, logDatabase.Database, logDatabase.Server), ex);
            }
        }

        /// <summary>
        /// This is the same lookup as the LogDatabase overload, but it takes server and database as
        /// plain strings and does not report the compression flag. The caller gets the stored bytes
        /// without knowing whether they are compressed.
        /// </summary>
        public byte[] SelectMessageContext(Guid messageGUID, string server, string database)
        {
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>
                {
                    new SqlParameter { ParameterName = "@messageGUID", SqlDbType = SqlDbType.UniqueIdentifier, Value = messageGUID },
                    new SqlParameter { ParameterName = "@logServerName", SqlDbType = SqlDbType.VarChar, Value = server },
                    new SqlParameter { ParameterName = "@logDatabaseName", SqlDbType = SqlDbType.VarChar, Value = database }
                };

                using (SqlConnection cn = GetSqlConnection())
                {
                    using (SqlCommand cmd = GetSqlCommand(cn, "Log_MessageData_SelectMessage", parameters))
                    {
                        var reader = cmd.ExecuteReader();

                        while (reader.Read())
                        {
                            if (reader["MESSAGECONTEXT"] == null || reader["MESSAGECONTEXT"] == DBNull.Value)
                            {
                                return null;
                            }

                            return (byte[])reader["MESSAGECONTEXT"];
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to get message with Message Guid: '{0}' from the Log database: ", messageGUID), ex);
            }
        }

        public byte[] SelectMessageBody(Guid messageGUID, LogDatabase logDatabase, int bodyId = 0)
        {
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>
                {
                    new SqlParameter { ParameterName = "@messageGUID", SqlDbType = SqlDbType.UniqueIdentifier, Value = messageGUID },
                    new SqlParameter { ParameterName = "@bodyId", SqlDbType = SqlDbType.Int, Value = bodyId },
                    new SqlParameter { ParameterName = "@logServerName", SqlDbType = SqlDbType.VarChar, Value = logDatabase.Server },
                    new SqlParameter { ParameterName = "@logdatabaseName", SqlDbType = SqlDbType.VarChar, Value = logDatabase.Database }
                };

                using (SqlConnection cn = GetSqlConnection())
                {
                    using (SqlCommand cmd = GetSqlCommand(cn, "Log_MessageData_SelectMessage", parameters))
                    {
                        var reader = cmd.ExecuteReader();

                        while (reader.Read())
                        {
                            // The NULL test uses IsDBNull by ordinal, so a NULL body yields null
                            // instead of a failed byte[] cast.
                            if(reader.IsDBNull(reader.GetOrdinal("MessageBody")))
                            {
                                return null;
                            }
                            return (byte[])reader["MessageBody"];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to get message with id '{0}' from log database {1} on database server{2}.", messageGUID, logDatabase.Database, logDatabase.Server), ex);
            }

            return null;
        }

        /// <summary>
        /// Looks a body up by part index through its own procedure and reads only the first row's
        /// MessageBody; no rows give null. There is no NULL test here, so a NULL MessageBody makes
        /// the byte[] cast throw InvalidCastException, which reaches the caller wrapped by the
        /// catch below.
        /// </summary>
        public byte[] SelectMessageBody(Guid messageGUID, int partIndex, LogDatabase logDatabase)
        {
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>
                {
                    new SqlParameter { ParameterName = "@messageGUID", SqlDbType = SqlDbType.UniqueIdentifier, Value = messageGUID },
                    new SqlParameter { ParameterName = "@partIndex", SqlDbType = SqlDbType.Int, Value = partIndex },
                    new SqlParameter { ParameterName = "@logServerName", SqlDbType = SqlDbType.VarChar, Value = logDatabase.Server },
                    new SqlParameter { ParameterName = "@logdatabaseName", SqlDbType = SqlDbType.VarChar, Value = logDatabase.Database }
                };

                using (SqlConnection cn = GetSqlConnection())
                {
                    using (SqlCommand cmd = GetSqlCommand(cn, "Log_MessageData_SelectMessageByMessageIdAndPartIndex", parameters))
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                return (byte[])reader["MessageBody"];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to get message with id '{0}' from log database '{1}' at log server '{2}'.", messageGUID, logDatabase.Database, logDatabase.Server), ex);
            }

            return null;
        }

        /// <summary>
        /// Returns at most one entry per EventId, each holding its header fields, its optional
        /// context and the bodies found for it. The procedure yields a row per event and body pair,
        /// and the loop folds rows into the current event while EventId stays the same, so rows for
        /// one event must arrive next to each other. Example: rows (E1, body 1), (E1, body 2), (E2,
        /// no body) give E1 with two bodies and E2 with BodiesToProcess left null.
        /// </summary>
        public Dictionary<Guid, EventToProcess> SelectMessagesToProcess(int messageCount, LogDatabase logDatabase)
        {
            Dictionary<Guid, EventToProcess> events = new Dictionary<Guid, EventToProcess>();

            try
            {
                var parameters = new List<SqlParameter>();
                SqlParameter paraMessageCount = new SqlParameter("@numberOfItems", SqlDbType.Int);
                SqlParameter paraServer = new SqlParameter("@logServerName", SqlDbType.VarChar);
                SqlParameter paraDatabase = new SqlParameter("@logdatabaseName", SqlDbType.VarChar);
                paraServer.Value = logDatabase.Server;
                paraDatabase.Value = logDatabase.Database;
                paraMessageCount.Value = messageCount;
                parameters.Add(paraMessageCount);
                parameters.Add(paraServer);
                parameters.Add(paraDatabase);

                using (var cn = GetSqlConnection())
                {
                    using (var cmd = GetSqlCommand(cn, "Log_MessageProcessing_SelectUnprocessed", parameters))
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            // ev carries the event built from the previous row, so later rows with
                            // the same EventId can add their bodies to it.
                            EventToProcess ev = null;
                            while (reader.Read())
                            {
                                // EventId is read on every row because it decides whether the row
                                // starts a new event or extends the current one.
                                Guid EventId = (Guid)reader["EventId"];

                                // A new event object is built only when EventId differs from the
                                // previous row's.
                                if (ev == null || ev.EventId != EventId)
                                {
                                    // Columns that may be NULL go through the ParseNullable
                                    // helpers. The direct casts expect their columns to be
                                    // non-NULL, because casting DBNull throws and ends the whole
                                    // batch with the wrapped exception.
                                    ev = new EventToProcess
                                    {
                                        EventId = EventId,
                                        LogDateTime = (DateTimeOffset)reader["LogDateTime"],
                                        MessageGUID = (Guid)reader["MessageGUID"],
                                        LogAgentValueId = (long)reader["LogAgentValueId"],
                                        OriginalMessageTypeName = (string)reader["OriginalMessageTypeName"],
                                        LogDatabase = logDatabase,
                                        TotalSize = ParseNullableLong(reader["TotalSize"]),
                                        EndPointId = ParseNullableInt(reader["EndPointId"]),

                                        MessageTypeId = ParseNullableInt(reader["MessageTypeId"]),
                                        ProcessingState = (ProcessingState)reader["ProcessingState"],
                                        EventDirection = ParseNullableEventDirection(reader["EventDirection"]),
                                        EndPointDirection = (Direction)reader["EndPointDirection"],
                                    };
                                    // ApplicationInterchangeId and LocalInterchangeId are assigned
                                    // only when present, so they keep the EventToProcess defaults
                                    // otherwise.
                                    if (reader["ApplicationInterchangeId"] != null && reader["ApplicationInterchangeId"] != DBNull.Value)
                                    {
                                        ev.ApplicationInterchangeId = (string)reader["ApplicationInterchangeId"];
                                    }
                                    if (reader["LocalInterchangeId"] != null && reader["LocalInterchangeId"] != DBNull.Value)
                                    {
                                        ev.LocalInterchangeId = (Guid)reader["LocalInterchangeId"];
                                    }
                                    // The context is attached only when MessageContext is present.
                                    // IsCompressed is read only in that case.
                                    if (reader["MessageContext"] != null && reader["MessageContext"] != DBNull.Value)
                                    {
                                        ev.ContextToProcess = new ContextToProcess
                                        {
                                            Context = (byte[])reader["MessageContext"],
                                            IsCompressed = (bool)reader["IsCompressed"],
                                        };
                                    }
                                    // The ContainsKey guard keeps Add from throwing
                                    // ArgumentException on a repeated EventId. The first object
                                    // stored for an id is the one returned.
                                    if (!events.ContainsKey(ev.EventId))
                                    {
                                        events.Add(ev.EventId, ev);
                                    }
                                }

                                // A body is added only when both BodyId and MessageBody are
                                // non-NULL. An event whose rows carry no body keeps
                                // BodiesToProcess null rather than an empty list, so callers must
                                // check for null.
                                if (reader["BodyId"] != null && reader["BodyId"] != DBNull.Value && reader["MessageBody"] != null && reader["MessageBody"] != DBNull.Value)
                                {
                                    // The list is created the first time the current event gets a
                                    // body.
                                    if (ev.BodiesToProcess == null)
                                    {
                                        ev.BodiesToProcess = new List<BodyToProcess>();
                                    }
                                    BodyToProcess body = new BodyToProcess
                                    {
                                        BodyId = (int)reader["BodyId"],
                                        Body = (byte[])reader["MessageBody"],
                                        IsFragmented = (bool)reader["IsFragmented"],
                                        Size = ParseNullableLong(reader["Size"])
                                    };
                                    ev.BodiesToProcess.Add(body);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // DatabaseOnServerToString names the log database and server in the message, and
                // the original error stays as InnerException.
                throw new Exception("Failed to select unprocessed events to be processed from Gallerel Log " + logDatabase.DatabaseOnServerToString() + ".", ex);
            }
            return events;
        }
        public Dictionary<Guid, EventToProcess> SelectEventsToBeCounted(int eventCount, LogDatabase logDatabase)
        {
            Dictionary<Guid, EventToProcess> events = new Dictionary<Guid, EventToProcess>();

            try
            {
                var parameters = new List<SqlParameter>();
                SqlParameter paraMessageCount = new SqlParameter("@numberOfItems", SqlDbType.Int);
                SqlParameter paraServer = new SqlParameter("@logServerName", SqlDbType.VarChar);
                SqlParameter paraDatabase = new SqlParameter("@logdatabaseName", SqlDbType.VarChar);
                paraServer.Value = logDatabase.Server;
                paraDatabase.Value = logDatabase.Database;
                paraMessageCount.Value = eventCount;
                parameters.Add(paraMessageCount);
                parameters.Add(paraServer);
                parameters.Add(paraDatabase);

                using (var cn = GetSqlConnection())
                {
                    using (var cmd = GetSqlCommand(cn, "Log_MessageProcessing_SelectToBeCounted", parameters))
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            EventToProcess ev = null;
                            while (reader.Read())
                            {
                                Guid EventId = (Guid)reader["EventId"];

                                if (ev == null || ev.EventId != EventId)
                                {
                                    ev = new EventToProcess
                                    {
                                        EventId = EventId,
                                        LogDateTime = (DateTimeOffset)reader["LogDateTime"],
                                        EndPointId = ParseNullableInt(reader["EndPointId"]),
                                        OriginalMessageTypeName = (string)reader["OriginalMessageTypeName"],
                                        LogAgentValueId = (long)reader["LogAgentValueId"],
                                        EndPointDirection = (Direction)reader["EndPointDirection"],                                        
                                        EventDirection = ParseNullableEventDirection(reader["EventDirection"]),
                                        LogDatabase = logDatabase,
                                    };
                                    if (!events.ContainsKey(ev.EventId))
                                    {
                                        events.Add(ev.EventId, ev);
                                    }
                                }                               
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to select unprocessed events to be counted from Gallerel Log " + logDatabase.DatabaseOnServerToString() + ".", ex);
            }
            return events;
        }

        /// <summary>
        /// Convert.ToInt32 accepts any numeric column type, so smallint or bigint values work as
        /// long as they fit. A value outside the int range throws OverflowException, and null or
        /// DBNull becomes null.
        /// </summary>
        private int? ParseNullableInt(object value)
        {
            if (value == null || value == DBNull.Value)
                return null;
            else
                return Convert.ToInt32(value);
        }
        /// <summary>
        /// Follows the same rule for long: null or DBNull becomes null, and anything else goes
        /// through Convert.ToInt64.
        /// </summary>
        private long? ParseNullableLong(object value)
        {
            if (value == null || value == DBNull.Value)
                return null;
            else
                return Convert.ToInt64(value);
        }
        /// <summary>
        /// NULL maps to EventDirection.Unknown instead of a nullable value. The other branch is an
        /// unboxing cast, which succeeds only if the boxed value has the enum's underlying type; a
        /// column of another integer width throws InvalidCastException.
        /// </summary>
        private EventDirection ParseNullableEventDirection(object value)
        {
            if (value == null || value == DBNull.Value)
                return EventDirection.Unknown;
            else
                return (EventDirection)value;
        }

        /// <summary>
        /// ExecuteScalar returns the first column of the first row, and the value is cast straight
        /// to bool. If the procedure returns no row or a NULL, the cast throws and the catch wraps
        /// the error.
        /// </summary>
        public bool SelectIsMessageFragmented(Guid messageGUID, LogDatabase logDatabase)
        {
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>
                {
                    new SqlParameter { ParameterName = "@messageGUID", SqlDbType = SqlDbType.UniqueIdentifier, Value = messageGUID },
                    new SqlParameter { ParameterName = "@logServerName", SqlDbType = SqlDbType.VarChar, Value = logDatabase.Server },
                    new SqlParameter { ParameterName = "@logDatabaseName", SqlDbType = SqlDbType.VarChar, Value = logDatabase.Database }
                };
                using (SqlConnection cn = GetSqlConnection())
                {
                    using (SqlCommand cmd = GetSqlCommand(cn, "Log_MessageData_SelectIsFragmentedMessage", parameters))
                    {
                        return (bool)cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to get message with message id '{0}' in database '{1}' on server '{2}'", messageGUID, logDatabase.Database, logDatabase.Server), ex);
            }
        }

        public DTACopyTrackedData CopyTrackedData(int maxNumberOfCopiedDataRows, long logAgentValueId, DTACopyTrackedData lastTrackedData, bool continueOnMissingParts, Guid correlationId)
        {
            SqlParameter paraLastDateTimeForTrackedData = CreateParameterLastDateTimeForTrackedData(lastTrackedData);

            var parameters = new[]
            {
                new SqlParameter("@maxRows", SqlDbType.Int) { Value = maxNumberOfCopiedDataRows },
                new SqlParameter("@logAgentValueId", SqlDbType.Int) { Value = logAgentValueId },
                 paraLastDateTimeForTrackedData,
                new SqlParameter("@continueOnMissingParts", SqlDbType.Bit) { Value = continueOnMissingParts },
                new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier) { Value = correlationId }
            };

            DataTable bodyTrackingTableResult;

            // Suppress runs the read outside any ambient transaction. The read therefore does not
            // enlist in the caller's transaction, and the insert step decides its own transaction
            // separately.
            using (var scope = new TransactionScope(
                    TransactionScopeOption.Suppress,
                    TimeSpan.Zero))
            {
                bodyTrackingTableResult = Query(parameters, "Log_DTAGetTrackedData");

                scope.Complete();
            }

            return InsertTrackedData(logAgentValueId, correlationId, bodyTrackingTableResult);
        }

        /// <summary>
        /// A null lastTrackedData, or one without LastLogDateTime, sends DBNull, so no resume point
        /// is passed. Otherwise the stored time is sent as datetime2.
        /// </summary>
        private static SqlParameter CreateParameterLastDateTimeForTrackedData(DTACopyTrackedData lastTrackedData)
        {
            SqlParameter paraLastDateTimeForTrackedData = (lastTrackedData == null || !lastTrackedData.LastLogDateTime.HasValue) 
               ? new SqlParameter("@lastDateTimeForTrackedData", SqlDbType.DateTime2) { Value = DBNull.Value }
               : new SqlParameter("@lastDateTimeForTrackedData", SqlDbType.DateTime2) { Value = lastTrackedData.LastLogDateTime.Value }; 

            return paraLastDateTimeForTrackedData;
        }

        /// <summary>
        /// With an empty result table nothing is written, and a fresh DTACopyTrackedData is
        /// returned with its fields as constructed. Otherwise InsertedRows is the row count and
        /// LastLogDateTime is the largest InsertionDateTime. For example, rows stamped 10:00, 10:05
        /// and 10:02 give 10:05, which is sent on the next call when this object is passed back.
        /// </summary>
        private DTACopyTrackedData InsertTrackedData(long logAgentValueId, Guid correlationId, DataTable bodyTrackingTableResult)
        {
            DTACopyTrackedData returnValue = new DTACopyTrackedData();
            if (Common.Data.DataTable.HasData(bodyTrackingTableResult))
            {
                returnValue.InsertedRows = Common.Data.DataTable.CountRows(bodyTrackingTableResult);
                // Compute evaluates the max aggregate over all rows, since the empty filter string
                // selects every row.
                returnValue.LastLogDateTime = Convert.ToDateTime(bodyTrackingTableResult.Compute("max([InsertionDateTime])", string.Empty));

                DynamicParameters args = new DynamicParameters();
                // The whole DataTable goes to the procedure as the single @data argument, together
                // with the agent id and correlation id.
                args.Add("@data", bodyTrackingTableResult, DbType.Object);
                args.Add("@logAgentValueId", logAgentValueId);
                args.Add("@correlationId", correlationId);
                // Required joins an ambient transaction if one exists and otherwise starts a new
                // one. When this scope owns the transaction, Complete must be reached for the
                // insert to commit, so an exception from Execute rolls it back when the scope is
                // disposed.
                using (var scope = new TransactionScope(
                    TransactionScopeOption.Required,
                    TimeSpan.Zero))
                {
                    Execute(args, "Log_DTAInsertTrackedData");

                    scope.Complete();
                }
            }

            return returnValue;
        }
        /// <summary>
        /// Follows the same two-step flow as CopyTrackedData but reads through the retry procedure.
        /// It sends continueOnMissingParts as an int 1 or 0 rather than a bit.
        /// </summary>
        public DTACopyTrackedData RetryCopyTrackedData(int maxNumberOfCopiedDataRows, long logAgentValueId, DTACopyTrackedData lastTrackedData, bool continueOnMissingParts, Guid correlationId)
        {
            SqlParameter paramLastLogDateTime = CreateParameterLastDateTimeForTrackedData(lastTrackedData);

            var parameters = new[]
            {
                new SqlParameter("@maxRows", SqlDbType.Int) { Value = maxNumberOfCopiedDataRows },
                new SqlParameter("@logAgentValueId", SqlDbType.Int) { Value = logAgentValueId },
                paramLastLogDateTime,
                new SqlParameter("@continueOnMissingParts", SqlDbType.Int) { Value = (continueOnMissingParts ? 1 : 0) },
                new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier) { Value = correlationId }
            };

            System.Data.DataTable bodyTrackingTableResult;

            using (var scope = new TransactionScope(
                    TransactionScopeOption.Suppress,
                    TimeSpan.Zero))
            {
                bodyTrackingTableResult = Query(parameters, "Log_DTARetryGetTrackedData");

                scope.Complete();
            }

            return InsertTrackedData(logAgentValueId, correlationId, bodyTrackingTableResult);
        }

        /// <summary>
        /// Writes one body row. A missing size is sent as a null parameter value, so the column
        /// receives NULL, and logDateTime is typed as DateTimeOffset so its offset is kept.
        /// </summary>
        public void Insert(Guid messageGuid, int bodyId, DateTimeOffset logDateTime, byte[] body, long? size, long logAgentValueId)
        {
            DynamicParameters args = new DynamicParameters();
            args.Add("@messageGuid", messageGuid);
            args.Add("@bodyId", bodyId);
            args.Add("@logDateTime", logDateTime, DbType.DateTimeOffset);
            args.Add("@messageBody", body);
            if (size.HasValue)
                args.Add("@size", size.Value);
            else
                args.Add("@size", null);
            args.Add("@logAgentValueId", logAgentValueId);

            Execute(args, "Log_MessageData_Insert");
        }

        /// <summary>
        /// Sets the stored size of one body, identified by message id and body id within the given
        /// log database.
        /// </summary>
        public void Update(LogDatabase logDatabase, Guid messageGuid, int bodyId, long size)
        {
            DynamicParameters args = new DynamicParameters();
            args.Add("@logServerName", logDatabase.Server);
            args.Add("@logDatabaseName", logDatabase.Database);
            args.Add("@messageGuid", messageGuid);
            args.Add("@bodyId", bodyId);
            args.Add("@size", size);

            Execute(args, "Log_MessageData_Update");
        }

        /// <summary>
        /// Passes the day count, the target log database, the agent ids, the current user and a
        /// correlation id to the delete procedure, outside any ambient transaction.
        /// </summary>
        public void DeleteMessageDataRowsForMissingEvents(int days, List<LogAgent> logAgents, string server, string database, Guid correlationId)
        {
            // The agent ids are joined into one comma-separated string; for example, ids 3, 7 and
            // 12 become "3,7,12". Aggregate without a seed throws InvalidOperationException on an
            // empty list, so at least one log agent is required.
            var parameters = new[]
            {
                new SqlParameter("@days", SqlDbType.Int) { Value = days },                
                new SqlParameter("@logServerName", SqlDbType.VarChar) { Value = server },
                new SqlParameter("@logDatabaseName", SqlDbType.VarChar) { Value = database },
                new SqlParameter("@logAgentValueIds", SqlDbType.VarChar) { Value = logAgents.Select(la => la.LogAgentValueId.ToString()).Aggregate((v, next) => v + "," + next) },
                new SqlParameter("@domainUser", SqlDbType.VarChar) { Value = currentUser },
                new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier) { Value = correlationId }
            };

            using (var scope = new TransactionScope(
                    TransactionScopeOption.Suppress,
                    TimeSpan.Zero))
            {
                using (SqlConnection cn = GetSqlConnection())
                {
                    using (var cmd = new SqlCommand("Log_MessageData_DeleteForMissingEvents", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddRange(parameters);
                        // 60 * 15 gives 900 seconds, which is fifteen minutes. The timeout is set
                        // on this command only, while Query uses 600 seconds.
                        cmd.CommandTimeout = 60 * 15;
                        cmd.ExecuteNonQuery();
                    }
                }
                scope.Complete();
            }
        }
        /// <summary>
        /// Runs a stored procedure and loads its rows into a new DataTable with a 600-second
        /// (ten-minute) command timeout. No rows give an empty table, not null. SqlDataAdapter.Fill
        /// opens the connection itself if it is closed and restores its state afterwards.
        /// </summary>
        private DataTable Query(SqlParameter[] p, string procedureName)
        {
            DataTable table = new DataTable();
            using (SqlConnection cn = GetSqlConnection())
            {
                using (var cmd = new SqlCommand(procedureName, cn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddRange(p);
                    cmd.CommandTimeout = 600;
                    using (var reader = new SqlDataAdapter(cmd))
                    {
                        reader.Fill(table);
                    }
                }
            }
            return table;
        }
    }
}
