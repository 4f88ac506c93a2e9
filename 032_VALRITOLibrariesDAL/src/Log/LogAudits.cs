using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Transactions;
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Api.v4.LogAuditSearch;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.DAL.Log
{
    /// <summary>
    /// Handles selects and inserts of LogAudits
    /// </summary>
    public class LogAudits : DataAccess
    {
        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="LogAudits" /> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="currentUser">The current user.</param>
        public LogAudits(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Selects LogAudits by search using specified searchJson.   
        /// </summary>
        /// <param name="searchJson">The <see cref="LogAuditSearchJson" /> that contains the search configuration.</param>
        /// <param name="databases">The databases to query.</param>
        /// <returns>A list of <see cref="LogAudit" />.</returns>
        public List<LogAudit> SelectBySearch(LogAuditSearchJson searchJson, List<LogDatabase> databases)
        {
            DynamicParameters parameters = CreateDefaultParameters(searchJson, databases);

            parameters.Add("@numberOfItems", searchJson.NumberOfItems);
            parameters.Add("@page", searchJson.Page);
            parameters.Add("@orderBy", searchJson.OrderBy);

            // ToList is called on a sequence that Query has already filled while its connection
            // was open.
            return Query(parameters, "Log_LogAudits_SelectBySearch").ToList();
        }

        /// <summary>
        /// Counts LogAudits by search using specified searchJson.   
        /// </summary>
        /// <param name="searchJson">The <see cref="LogAuditSearchJson" /> that contains the search configuration.</param>
        /// <param name="databases">The databases to query.</param>
        /// <returns>Number of LogAudits.</returns>
        public int CountBySearch(LogAuditSearchJson searchJson, List<LogDatabase> databases)
        {
            DynamicParameters parameters = CreateDefaultParameters(searchJson, databases);

            return Count(parameters, "Log_LogAudits_CountBySearch");
        }

        /// <summary>
        /// Selects LogAudit users.
        /// </summary>
        /// <param name="logServerName">Name of the log server.</param>
        /// <param name="logDatabaseName">Name of the log database.</param>
        /// <returns>Users found in loaded LogAudits.</returns>
        public List<string> SelectUsers(string logServerName, string logDatabaseName)
        {
            var parameters = new DynamicParameters();

            parameters.Add("@logServerName", logServerName);
            parameters.Add("@logDatabaseName", logDatabaseName);

            using (var conn = GetSqlConnection())
            {
                // Users are filtered only by log server and log database name, not by the search
                // filters.
                return conn.Query<string>("Log_LogAudits_SelectUsers", parameters, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Selects LogAudit functions.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <param name="database">The database.</param>
        /// <returns>Functions found in loaded LogAudits.</returns>
        public List<string> SelectFunctions(string server, string database)
        {
            var parameters = new DynamicParameters();

            parameters.Add("@logServerName", server);
            parameters.Add("@logDatabaseName", database);

            using (var conn = GetSqlConnection())
            {
                return conn.Query<string>("Log_LogAudits_SelectFunctions", parameters, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Delete all Log Audits.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <exception cref="Exception"></exception>
        public virtual void Purge(string userName, Guid correlationId)
        {
            var paramsUser = new SqlParameter("@domainUser", SqlDbType.VarChar)
            {
                Value = userName
            };

            var paramsCorrelationId = new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier)
            {
                Value = correlationId
            };


            try
            {
                // Suppress runs the purge outside any ambient transaction, so a caller's rollback
                // cannot undo the purge and a purge failure does not doom the caller's
                // transaction.
                using (var ts = new TransactionScope(TransactionScopeOption.Suppress))
                {

                    using (var conn = GetSqlConnection())
                    using (SqlCommand command = GetSqlCommand(conn, "Log_LogAudits_PurgeAll", new List<SqlParameter>() { paramsUser, paramsCorrelationId }))
                    {
                        command.ExecuteNonQuery();
                    }

                    // Inside a Suppress scope there is no transaction to commit, so Complete only
                    // closes the scope; the delete is already final when ExecuteNonQuery returns.
                    ts.Complete();
                }
            }
            catch (Exception ex)
            {
                // The message names the configuration database and server rather than the log
                // database, and the original exception stays as the inner exception.
                throw new Exception("Failed to purge LogAudits in current active Log Database using the following configuration database: '" + DatabaseName + " on database server instance: '" + DatabaseServerName + "'. \r\nException details: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Deletes LogAudits by days
        /// </summary>
        /// <param name="days">The number of days to save.</param>
        /// <param name="server">The log database server name.</param>
        /// <param name="database">The log database name.</param>
        /// <param name="correlationId">The correlation id.</param>
        /// <returns>Number of deleted LogAudits</returns>
        public int DeleteByDays(int days, string server, string database, Guid correlationId)
        {
            try
            {
                var deleted = 0;

                var paramsDays = new SqlParameter("@days", SqlDbType.Int)
                {
                    Value = days
                };
                var paramsServer = new SqlParameter("@logServerName", SqlDbType.VarChar)
                {
                    Value = server
                };
                var paramsDatabase = new SqlParameter("@logdatabaseName", SqlDbType.VarChar)
                {
                    Value = database
                };
                // The deleting user comes from the instance's current user, not from a parameter,
                // unlike Purge, which takes the user name from its caller.
                var paramsUser = new SqlParameter("@domainUser", SqlDbType.VarChar)
                {
                    Value = currentUser
                };
                var paramsCorrelationId = new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier)
                {
                    Value = correlationId
                };

                SqlConnection conn;
                SqlCommand command;
                using (conn = GetSqlConnection())
                using (command = GetSqlCommand(conn, "Log_LogAudits_DeleteByDays", new List<SqlParameter>() { paramsDays, paramsServer, paramsDatabase, paramsUser, paramsCorrelationId }))
                {
                    // The number to deleted LogAudits 
                    deleted += Convert.ToInt32(command.ExecuteScalar());
                }

                return deleted;
            }
            catch (Exception ex)
            {
                // Any failure, including a conversion error on the returned count, is rethrown
                // with the log database and server names and the original as inner exception.
                throw new Exception("There is a problem to delete LogAudis from database instance: '" + database + "' on server: '" + server + "'", ex);
            }
        }

        /// <summary>
        /// Inserts LogAudit in current active Log Database.
        /// </summary>
        /// <param name="auditLogText">The audit log text.</param>
        /// <param name="level">The level. Information, Warning or Error etc.</param>
        /// <param name="correlationId">The correlation id.</param>
        public virtual void Insert(string auditLogText, LogAuditLevel level, Guid correlationId)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@operation", auditLogText);
                parameters.Add("@level", level);
                parameters.Add("@correlationId", correlationId);
                parameters.Add("@domainUser", currentUser);
                Execute(parameters, "Log_LogAudits_Insert");
            }
            catch (Exception ex)
            {
                // The audit text and correlation id go into the message, so the failed entry can
                // be rebuilt from the event log.
                var errorMessage = string.Format("Failed to insert Log Audit to Gallerel log database. Level='{0}', Operation='{1}', Exception='{2}', correlationId='{3}'", level, auditLogText, ex.Message, correlationId);

                // Failures are written to the Windows Application event log, because the log
                // database this method writes to is the thing that failed.
                var eventLog = new EventLog("Application");
                // Writing an entry needs the event source "Gallerel - Log Audit"; if that source
                // is not registered, writing it may need rights the process lacks, and that
                // exception escapes the catch block instead of the wrapped one below.
                eventLog.Source = "Gallerel - Log Audit";
                eventLog.WriteEntry(errorMessage, EventLogEntryType.Error);

                // The error is rethrown after logging, so callers still see the insert fail.
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Inserts LogAudit in current active Log Database.
        /// </summary>
        /// <param name="auditLog">The <see cref="LogAudit" /> to insert</param>
        public virtual void Insert(LogAudit auditLog)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@operation", auditLog.Operation);
                parameters.Add("@level", auditLog.Level);
                parameters.Add("@domainUser", currentUser);
                parameters.Add("@correlationId", auditLog.CorrelationId);
                parameters.Add("@status", auditLog.Status);
                parameters.Add("@source", auditLog.Source);
                parameters.Add("@function", auditLog.Function);
                parameters.Add("@requestSource", auditLog.RequestSource);
                parameters.Add("@duration", auditLog.Duration);
                // Both overloads call the same stored procedure; the shorter one leaves status,
                // source, function, request source and duration unsent.
                Execute(parameters, "Log_LogAudits_Insert");
            }
            catch (Exception ex)
            {

                // The LogAudit is formatted with its own ToString, so what the message holds
                // depends on that type.
                var errorMessage = string.Format("Failed to insert Log Audit to Gallerel log database. {0}, Exception='{1}'", auditLog, ex.Message);
                // A trace line is written before the event log entry, so the message is still
                // recorded if writing to the event log throws.
                Trace.WriteLine(errorMessage);

                var eventLog = new EventLog("Application");
                eventLog.Source = "Gallerel - Log Audit";
                eventLog.WriteEntry(errorMessage, EventLogEntryType.Error);

                throw new Exception(errorMessage, ex);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Creates the default parameters for dapper.
        /// </summary>
        /// <param name="searchJson">The <see cref="LogAuditSearchJson" /> that contains the search configuration.</param>
        /// <param name="databases">The databases to query</param>
        /// <returns><see cref="DynamicParameters" /> for select or count.</returns>
        private static DynamicParameters CreateDefaultParameters(LogAuditSearchJson searchJson, List<LogDatabase> databases)
        {
            var parameters = new DynamicParameters();

            // The same table-valued parameters feed the select and the count, so a page and its
            // total always use the same filter.
            parameters.AddDatabaseTable(databases, "logDatabases");
            parameters.AddIntTable(searchJson.Levels, "levels");
            parameters.AddStringTable(searchJson.Functions, "functions");
            parameters.AddStringTable(searchJson.Users, "users");

            // A null or whitespace-only operation is sent as an empty string, never as null.
            parameters.Add("@operation", string.IsNullOrWhiteSpace(searchJson.Operation) ? string.Empty : searchJson.Operation);
            // DateTimeOffset bounds are converted to UTC, so the stored procedure compares them
            // against UTC times whatever offset the caller used.
            if (searchJson.From != null) parameters.Add("@fromDateTime", searchJson.From.Value.UtcDateTime);
            else parameters.Add("@fromDateTime", null);
            if (searchJson.To != null) parameters.Add("@toDateTime", searchJson.To.Value.UtcDateTime);
            else parameters.Add("@toDateTime", null);
            parameters.Add("@correlationId", searchJson.CorrelationId);

            return parameters;
        }

        /// <summary>
        /// Executes a stored procedure, returning the data typed as <see cref="LogAudit" />.
        /// </summary>
        /// <param name="p">The parameters to the query.</param>
        /// <param name="procedureName">The name of the stored procedure.</param>
        private IEnumerable<LogAudit> Query(DynamicParameters p, string procedureName)
        {
            // Dapper buffers results by default, so the rows are read into memory before the
            // connection is disposed when this block exits.
            using (var conn = GetSqlConnection())
            {
                // The sequence must not be made unbuffered, because it would then be enumerated
                // only after the connection has been disposed.
                return conn.Query<LogAudit>(procedureName, p, commandType: CommandType.StoredProcedure);
            }
        }

        #endregion
    }
}
