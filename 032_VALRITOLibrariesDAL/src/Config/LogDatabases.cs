/*
 * Gives data access to registered log databases through a central configuration database, mostly
 * by calling stored procedures via Dapper on connections from the base class. Row-returning calls
 * go through the protected Query helper, which maps rows to LogDatabase. Writes usually run inside
 * a TransactionScope that is completed only after the procedure returns. Report methods each open
 * their own connection and call procedures keyed by server and database name from
 * DefaultParameters, and GetLogDatabaseReport joins their results. Size and property lookups use a
 * text query and an ADO.NET DataSet instead.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Api.v4.LogDatabaseReport;
using VALRITO.Libraries.Model.Config;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    /// <summary>
    /// Every public method is standalone and opens its own connection, so calls need no set order
    /// and share no state beyond the connection string and currentUser held by the base class.
    /// </summary>
    public class LogDatabases : DataAccess
    {
        /// <summary>
        /// Template whose {0} becomes the bracket-escaped server name, forming a four-part name
        /// that reads master_files on that server. size counts 8 KB pages, so dividing by 128 gives
        /// megabytes with integer truncation, e.g. 12850 pages gives 100. GROUP BY database_id
        /// yields one row per matching database.
        /// </summary>
        private const string SQLPROCGETDATABASESIZE = "SELECT total_size_mb = CAST(SUM(size) / 128 AS INT) FROM [{0}].[master].[sys].[master_files] WITH(NOWAIT) WHERE DB_NAME(database_id) = @databaseName OR @databaseName IS NULL GROUP BY database_id";

        /// <summary>
        /// Both values go unchanged to the DataAccess base, which supplies GetSqlConnection,
        /// currentUser and the Count and long-timeout helpers used below.
        /// </summary>
        public LogDatabases(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
        }

        public List<LogDatabase> SelectAll()
        {
            // A null parameter object sends no parameters, so the procedure runs with its own
            // defaults for paging and filtering.
            return Query(null, "cnfg_LogDatabases_SelectAll").ToList();
        }

        public List<LogDatabase> SelectAll(int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@numberOfItems", numberOfItems);
            dynamicParameters.Add("@page", page);
            // An empty filter is left out so the procedure's default applies rather than an
            // empty-string filter.
            if (!string.IsNullOrEmpty(filter))
            {
                dynamicParameters.Add("@filter", filter);
            }

            // Uses IsNullOrWhiteSpace, not IsNullOrEmpty as for filter, so a blank orderBy like "
            // " is also omitted.
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                dynamicParameters.Add("@orderBy", orderBy);
            }

            return Query(dynamicParameters, "cnfg_LogDatabases_SelectAll").ToList();
        }

        public LogDatabase SelectById(int logDatabaseId)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@logDatabaseId", logDatabaseId);
            // Returns null when no row matches the id.
            return Query(dynamicParameters, "cnfg_LogDatabases_SelectById").FirstOrDefault();
        }

        public IList<LogDatabase> SelectByInterval(DateTime fromDate, DateTime toDate)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();

            dynamicParameters.Add("@fromDate", fromDate);
            dynamicParameters.Add("@toDate", toDate);
            // Both bounds are passed as given; the procedure decides whether they are inclusive.
            return Query(dynamicParameters, "cnfg_LogDatabases_SelectByInterval").ToList();
        }

        /// <summary>
        /// Returns nothing; a failed check reaches the caller only as an exception from the
        /// procedure.
        /// </summary>
        public void VerifyLinkedServer(string linkedServerName)
        {
            using (SqlConnection conn = this.GetSqlConnection())
            {
                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("@linkedServerName", linkedServerName);

                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    conn.Execute("Log_LinkedServer_Verify", dynamicParameters, null, null, CommandType.StoredProcedure);
                    // Complete marks the scope to commit on dispose; if Execute throws, Complete
                    // is skipped and disposal rolls the ambient transaction back.
                    scope.Complete();
                }
            }
        }

        public int CountAll(string filter = "")
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            if (!string.IsNullOrEmpty(filter))
            {
                dynamicParameters.Add("@filter", filter);
            }

            // An empty filter adds no parameter, matching how the paged SelectAll leaves the
            // filter out, so the count and page lists agree.
            return Count(dynamicParameters, "cnfg_LogDatabases_CountAll");
        }

        public virtual void Delete(int logDatabaseId, Guid correlationId)
        {
            using (SqlConnection conn = this.GetSqlConnection())
            {
                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("@logDatabaseId", logDatabaseId);
                // currentUser comes from the base class and is recorded as the acting user.
                dynamicParameters.Add("@domainUser", currentUser);
                dynamicParameters.Add("@correlationId", correlationId);

                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    conn.Execute("cnfg_LogDatabases_Delete", dynamicParameters, null, null, CommandType.StoredProcedure);
                    scope.Complete();
                }
            }
        }

        public virtual void SetRecoveryFull(LogDatabase logDatabase, Guid correlationId)
        {
            // The mode text is one of the two literals here, so callers cannot pass any other
            // value to the procedure.
            SetRecoveryMode(logDatabase, "FULL", correlationId);
        }

        public virtual void SetRecoverySimple(LogDatabase logDatabase, Guid correlationId)
        {
            SetRecoveryMode(logDatabase, "SIMPLE", correlationId);
        }

        /// <summary>
        /// Shared by the FULL and SIMPLE wrappers; the server and database names come from
        /// DefaultParameters, and the command timeout is 120 seconds.
        /// </summary>
        private void SetRecoveryMode(LogDatabase logDatabase, string mode, Guid correlationId)
        {
            DynamicParameters dynamicParameters = DefaultParameters(logDatabase);
            dynamicParameters.Add("@recoveryMode", mode);
            dynamicParameters.Add("@correlationId", correlationId);

            using (SqlConnection conn = GetSqlConnection())
            {
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    conn.Execute("cnfg_LogDatabases_RecoveryMode", dynamicParameters, null, 120, CommandType.StoredProcedure);
                    scope.Complete();
                }
            }
        }

        /// <summary>
        /// Returns the first string column of the first row the backup procedure yields, with a 300
        /// second timeout.
        /// </summary>
        public string Backup(LogDatabase logDatabase, string backupDirectory, string backupFilename, Guid correlationId)
        {
            DynamicParameters dynamicParameters = DefaultParameters(logDatabase);
            dynamicParameters.Add("@backupDirectory", backupDirectory);
            dynamicParameters.Add("@backupFilename", backupFilename);
            dynamicParameters.Add("@correlationId", correlationId);

            using (SqlConnection conn = GetSqlConnection())
            {
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    // Dapper buffers by default, so every row is read before Complete and before
                    // the connection is disposed.
                    IEnumerable<string> lines = conn.Query<string>("cnfg_LogDatabases_Backup", dynamicParameters, commandType: CommandType.StoredProcedure, commandTimeout: 300);
                    scope.Complete();
                    // First throws if the procedure returns no rows, after Complete has already
                    // been called, so the scope still commits.
                    return lines.First();
                }
            }
        }

        /// <summary>
        /// Same parameters and timeout as Backup, but it runs the procedure with Execute and
        /// discards any rows it returns.
        /// </summary>
        public void BackupRestore(LogDatabase logDatabase, string backupDirectory, string backupFilename, Guid correlationId)
        {
            DynamicParameters dynamicParameters = DefaultParameters(logDatabase);
            dynamicParameters.Add("@backupDirectory", backupDirectory);
            dynamicParameters.Add("@backupFilename", backupFilename);
            dynamicParameters.Add("@correlationId", correlationId);

            using (SqlConnection conn = GetSqlConnection())
            {
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    conn.Execute("cnfg_LogDatabases_BackupRestore", dynamicParameters, null, 300, CommandType.StoredProcedure);
                    scope.Complete();
                }
            }
        }

        /// <summary>
        /// Each section is fetched by a separate call on its own connection, in this order, so an
        /// exception in any one leaves the whole report unbuilt.
        /// </summary>
        public LogDatabaseReport GetLogDatabaseReport(LogDatabase logDatabase)
        {
            LogDatabaseReport logDatabaseReport = new LogDatabaseReport();

            logDatabaseReport.Server = GetLogDatabaseReportServer(logDatabase);
            logDatabaseReport.Information = GetLogDatabaseReportInformation(logDatabase);
            logDatabaseReport.Backups = GetLogDatabaseReportBackups(logDatabase);
            logDatabaseReport.Indexes = GetLogDatabaseReportIndexes(logDatabase);
            logDatabaseReport.EventCount = GetLogDatabaseReportEventCount(logDatabase);

            return logDatabaseReport;
        }

        /// <summary>
        /// Passing true buffers the rows, so ToList works on data already read before the
        /// connection is disposed.
        /// </summary>
        public List<LogDatabaseReportIndex> GetLogDatabaseReportIndexes(LogDatabase logDatabase)
        {
            DynamicParameters dynamicParameters = DefaultParameters(logDatabase);
            using (SqlConnection conn = GetSqlConnection())
            {
                return conn.Query<LogDatabaseReportIndex>("cnfg_LogDatabases_Report_Indexes", dynamicParameters, null, true, 300, CommandType.StoredProcedure).ToList();
            }
        }

        public List<LogDatabaseReportBackup> GetLogDatabaseReportBackups(LogDatabase logDatabase)
        {
            DynamicParameters dynamicParameters = DefaultParameters(logDatabase);
            using (SqlConnection conn = GetSqlConnection())
            {
                return conn.Query<LogDatabaseReportBackup>("cnfg_LogDatabases_Report_Backup", dynamicParameters, null, true, 300, CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Each row is split into an event count and its message type, and the message type is
        /// attached to the count.
        /// </summary>
        public List<LogDatabaseReportEventCount> GetLogDatabaseReportEventCount(LogDatabase logDatabase)
        {
            LogDatabaseReportEventCount currentEventCount;
            DynamicParameters dynamicParameters = DefaultParameters(logDatabase);
            List<LogDatabaseReportEventCount> result = new List<LogDatabaseReportEventCount>();
            using (SqlConnection conn = GetSqlConnection())
            {
                currentEventCount = null;
                // The mapped sequence returned by Query is discarded; results are gathered into
                // the captured list instead, one entry per row.
                conn.Query<LogDatabaseReportEventCount, MessageType, LogDatabaseReportEventCount>(
                    "cnfg_LogDatabases_Report_EventCount",
                    (ec, mt) =>
                    {
                        currentEventCount = ec;
                        currentEventCount.MessageType = mt;
                        result.Add(currentEventCount);
                        return currentEventCount;
                    },
                    dynamicParameters,
                    buffered: true, splitOn: "MessageTypeId",
                    commandTimeout: 600, commandType: CommandType.StoredProcedure);
            }
            return result;
        }

        /// <summary>
        /// Joins three procedures: size figures, date range figures, and a general information row
        /// joined with its files, into one object.
        /// </summary>
        public LogDatabaseReportInformation GetLogDatabaseReportInformation(LogDatabase logDatabase)
        {
            LogDatabaseReportInformation size;
            LogDatabaseReportInformation time;
            LogDatabaseReportInformation currentInformation = null;
            DynamicParameters dynamicParameters = DefaultParameters(logDatabase);
            using (SqlConnection conn = GetSqlConnection())
            {
                // FirstOrDefault leaves size null when the size procedure returns nothing, and the
                // merge below then skips those fields.
                size = conn.Query<LogDatabaseReportInformation>("cnfg_LogDatabases_Report_Size", dynamicParameters, null, true, 300, CommandType.StoredProcedure).FirstOrDefault();

                // The time procedure is keyed by the stored id, not by server and database names,
                // so logDatabase.LogDatabaseId must be set.
                DynamicParameters timeParameters = new DynamicParameters();
                timeParameters.Add("@logDatabaseId", logDatabase.LogDatabaseId);
                time = conn.Query<LogDatabaseReportInformation>("cnfg_LogDatabases_Report_Time", timeParameters, null, true, 300, CommandType.StoredProcedure).FirstOrDefault();

                conn.Query<LogDatabaseReportInformation, LogDatabaseReportFile, LogDatabaseReportInformation>(
                    "cnfg_LogDatabases_Report_Information",
                    (i, f) =>
                    {
                        // The information columns repeat on each file row, so only the first row
                        // becomes the result; later rows add only their file.
                        if (currentInformation == null)
                        {
                            currentInformation = i;
                            if (size != null)
                            {
                                currentInformation.Size = size.Size;
                                currentInformation.SpaceUsed = size.SpaceUsed;
                                currentInformation.SizeToSplitDatabaseOn = size.SizeToSplitDatabaseOn;
                            }

                            if (time != null)
                            {
                                currentInformation.StartDate = time.StartDate;
                                currentInformation.EndDate = time.EndDate;
                                currentInformation.Days = time.Days;
                                currentInformation.DaysToSplitDatabaseOn = time.DaysToSplitDatabaseOn;
                            }
                            // Files is replaced with a new list here, so any Files mapped from the
                            // first row's information part are discarded.
                            currentInformation.Files = new List<LogDatabaseReportFile>();
                        }
                        currentInformation.Files.Add(f);
                        return currentInformation;
                    }
                    , dynamicParameters, null, true, "Name", 300, CommandType.StoredProcedure);
            }

            return currentInformation;
        }

        public LogDatabaseReportServer GetLogDatabaseReportServer(LogDatabase logDatabase)
        {
            DynamicParameters dynamicParameters = DefaultParameters(logDatabase);
            using (SqlConnection conn = GetSqlConnection())
            {
                // Single throws unless the procedure returns exactly one row.
                return conn.Query<LogDatabaseReportServer>("cnfg_LogDatabases_Report_Server", dynamicParameters, null, true, 300, CommandType.StoredProcedure).Single();
            }
        }

        /// <summary>
        /// Builds the server and database name pair used by the recovery, backup and report
        /// procedures. A fresh object is made on each call, so parameters added afterwards do not
        /// leak between calls.
        /// </summary>
        private static DynamicParameters DefaultParameters(LogDatabase logDatabase)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@logServerName", logDatabase.Server);
            parameters.Add("@logDatabaseName", logDatabase.Database);
            return parameters;
        }

        /// <summary>
        /// Returns the procedure's result sets flattened into name and value pairs, or an empty
        /// list when HasData rejects the DataSet.
        /// </summary>
        public virtual List<KeyValuePair<string, string>> GetPropertiesForLogDatabase(LogDatabase logDatabase)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            // Parameters are typed as VarChar explicitly, unlike the Dapper calls, because they go
            // through a plain SqlCommand and SqlDataAdapter.
            SqlParameter reportDbServer = new SqlParameter("@server", SqlDbType.VarChar) { Value = logDatabase.Server };
            SqlParameter reportDbDatabase = new SqlParameter("@database", SqlDbType.VarChar) { Value = logDatabase.Database };

            parameters.Add(reportDbServer);
            parameters.Add(reportDbDatabase);

            DataSet ds = new DataSet();

            using (SqlConnection conn = GetSqlConnection())
            using (SqlDataAdapter adapter = new SqlDataAdapter(GetSqlCommand(conn, "cnfg_Admin_Report", parameters)))
            {
                // Fill failures are caught here and returned as a single error entry.
                try
                {
                    adapter.Fill(ds);
                }
                catch (Exception ex)
                {
                    List<KeyValuePair<string, string>> retValues = new List<KeyValuePair<string, string>>();
                    // The key holds a fixed message and the value the full exception text, so
                    // callers get one pair instead of an exception.
                    retValues.Add(
                        new KeyValuePair<string, string>("Failed to retrieve properties for Log Database.", ex.ToString()));
                    return retValues;
                }
            }

            if (VALRITO.Libraries.Common.Data.DataSet.HasData(ds))
            {
                return this.ExtractLogDatabaseInformationFromReportDatabase(ds);
            }
            else
            {
                return new List<KeyValuePair<string, string>>();
            }
        }

        /// <summary>
        /// Walks every table, row and column in order and adds one pair per cell, so column names
        /// repeat once per row. A table with 2 rows and 3 columns gives 6 pairs. This is why the
        /// result is a list and not a dictionary.
        /// </summary>
        private List<KeyValuePair<string, string>> ExtractLogDatabaseInformationFromReportDatabase(DataSet ds)
        {
            List<KeyValuePair<string, string>> retValues = new List<KeyValuePair<string, string>>();
            foreach (DataTable dt in ds.Tables)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // String interpolation turns DBNull into an empty string, so null cells
                        // appear as empty values.
                        retValues.Add(new KeyValuePair<string, string>(dc.ColumnName, $"{dr[dc]}"));
                    }
                }
            }

            return retValues;
        }

        public LogDatabase Insert(LogDatabase logDatabase, Guid correlationId)
        {
            DynamicParameters dynamicParameters = CreateDefaultInsertUpdateParameters(logDatabase, correlationId);
            dynamicParameters.Add("@startDate", logDatabase.StartDate);
            // An end date earlier than the start date, including an unset DateTime.MinValue, is
            // not sent, so the procedure's default applies.
            if (logDatabase.EndDate >= logDatabase.StartDate)
            {
                dynamicParameters.Add("@endDate", logDatabase.EndDate);
            }

            LogDatabase insertedItem = null;
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Query opens its connection inside this scope; the inserted row returned by the
                // procedure, or null if none, is the result.
                insertedItem = Query(dynamicParameters, "cnfg_LogDatabases_Insert").FirstOrDefault();
                scope.Complete();
            }

            return insertedItem;
        }

        /// <summary>
        /// The returned object is whatever the update procedure returns, not the argument passed
        /// in, and is null if it returns no row.
        /// </summary>
        public LogDatabase Update(LogDatabase logDatabase, Guid correlationId)
        {
            DynamicParameters dynamicParameters = CreateDefaultInsertUpdateParameters(logDatabase, correlationId);
            dynamicParameters.Add("@logDatabaseId", logDatabase.LogDatabaseId);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                logDatabase = Query(dynamicParameters, "cnfg_LogDatabases_Update").FirstOrDefault();
                scope.Complete();

                return logDatabase;
            }
        }

        /// <summary>
        /// Collects the fields shared by Insert and Update; each caller then adds its own start and
        /// end dates or id.
        /// </summary>
        private DynamicParameters CreateDefaultInsertUpdateParameters(LogDatabase logDatabase, Guid correlationId)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();

            // A null IsCloudServer is sent as false, so the procedure always gets a value.
            if (logDatabase.IsCloudServer != null)
            {
                dynamicParameters.Add("@isCloudServer", logDatabase.IsCloudServer.Value);
            }
            else
            {
                dynamicParameters.Add("@isCloudServer", false);
            }

            dynamicParameters.Add("@host", logDatabase.Host);
            dynamicParameters.Add("@serverName", logDatabase.GetFullServerName());
            dynamicParameters.Add("@isRemoteServer", logDatabase.IsRemoteServer);
            dynamicParameters.Add("@isReadOnly", logDatabase.IsReadOnly);
            dynamicParameters.Add("@databaseName", logDatabase.Database);
            dynamicParameters.Add("@description", logDatabase.Description);
            dynamicParameters.Add("@domainUser", currentUser);
            dynamicParameters.Add("@correlationId", correlationId);

            return dynamicParameters;
        }

        /// <summary>
        /// Success means only that the procedure ran without an exception; its returned strings are
        /// ignored.
        /// </summary>
        public bool CheckAvailability(LogDatabase logDatabase)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@serverName", logDatabase.Server);
            dynamicParameters.Add("@databaseName", logDatabase.Database);
            dynamicParameters.Add("@domainUser", currentUser);

            try
            {
                using (SqlConnection conn = GetSqlConnection())
                {
                    conn.Query<string>("cnfg_LogDatabases_CheckAvailability", dynamicParameters, null, true, null, CommandType.StoredProcedure);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Same procedure and parameters as CheckAvailability, but the catch rethrows, so callers
        /// get the exception instead of false.
        /// </summary>
        public bool CheckAvailabilityOnCreate(LogDatabase logDatabase)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@serverName", logDatabase.Server);
            dynamicParameters.Add("@databaseName", logDatabase.Database);
            dynamicParameters.Add("@domainUser", currentUser);

            try
            {
                using (SqlConnection conn = GetSqlConnection())
                {
                    conn.Query<string>("cnfg_LogDatabases_CheckAvailability", dynamicParameters, null, true, null, CommandType.StoredProcedure);
                    return true;
                }
            }
            catch
            {
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Dates equal to DateTime.MinValue mark a missing value and are kept as they are.
        /// </summary>
        public LogDatabase SelectArchiveTime(LogDatabase logDatabase)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@serverName", logDatabase.Server);
            dynamicParameters.Add("@databaseName", logDatabase.Database);

            LogDatabase returnValue = Query(dynamicParameters, "cnfg_LogDatabases_ArchiveTime").FirstOrDefault();
            if (returnValue.StartDate != DateTime.MinValue)
            {
                // SpecifyKind only labels the value as UTC; the clock time is not shifted.
                returnValue.StartDate = DateTime.SpecifyKind(returnValue.StartDate, DateTimeKind.Utc);
            }

            if (returnValue.EndDate != DateTime.MinValue)
            {
                returnValue.EndDate = DateTime.SpecifyKind(returnValue.EndDate, DateTimeKind.Utc);
            }

            return returnValue;
        }

        public void Shrink(LogDatabase logDatabase)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@logServerName", logDatabase.Server);
            dynamicParameters.Add("@logDatabaseName", logDatabase.Database);
            dynamicParameters.Add("@domainUser", currentUser);

            // Timeout handling is left to the base class helper.
            ExecuteWithLongTimeout(dynamicParameters, "cnfg_LogDatabases_Shrink");
        }

        public int IndexesReorganize(LogDatabase logDatabase)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@logServerName", logDatabase.Server);
            dynamicParameters.Add("@logDatabaseName", logDatabase.Database);
            dynamicParameters.Add("@domainUser", currentUser);

            // Returns the integer the base class Count helper reads from the procedure.
            return CountWithLongTimeout(dynamicParameters, "cnfg_LogDatabases_IndexesReorganize");
        }

        /// <summary>
        /// Runs the size template as text; a timeout of 0 lets SqlCommand wait without limit.
        /// </summary>
        public int SizeInMegabyte(LogDatabase logDatabase)
        {
            using (SqlConnection conn = GetSqlConnection())
            {
                // Doubling each closing bracket keeps a server name containing ] inside its
                // bracketed identifier.
                string sql = string.Format(SQLPROCGETDATABASESIZE, logDatabase.Server?.Replace("]", "]]"));
                DynamicParameters dynamicParameters = new DynamicParameters();
                // A null database name becomes an empty string, so the query's IS NULL branch is
                // not reached from here.
                dynamicParameters.Add("@databaseName", logDatabase.Database ?? string.Empty);
                var result = conn.Query<int>(sql, dynamicParameters, null, true, 0, CommandType.Text);

                // Single needs exactly one row, that is exactly one database matching the name, or
                // it throws.
                return result.Single();
            }
        }

        /// <summary>
        /// Returns true once the procedure runs; any error comes through as an exception, never as
        /// false.
        /// </summary>
        public bool CheckConsistency(LogDatabase logDatabase)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@serverName", logDatabase.Server);
            dynamicParameters.Add("@databaseName", logDatabase.Database);
            dynamicParameters.Add("@domainUser", currentUser);

            using (SqlConnection conn = GetSqlConnection())
            {
                conn.Query<string>("cnfg_LogDatabases_CheckConsistency", dynamicParameters, null, true, null, CommandType.StoredProcedure);
                return true;
            }
        }

        /// <summary>
        /// Buffered is true, so Dapper reads all rows into memory before the using block disposes
        /// the connection, and callers can enumerate the result afterwards.
        /// </summary>
        protected IEnumerable<LogDatabase> Query(DynamicParameters dynamicParameters, string procedureName)
        {
            using (SqlConnection conn = GetSqlConnection())
            {
                return conn.Query<LogDatabase>(procedureName, dynamicParameters, null, true, null, CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Runs without a TransactionScope, unlike most other write methods here.
        /// </summary>
        public void GrantServicesAccess(LogDatabase logDatabase, string serviceUser, string role, Guid correlationId)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@serverName", logDatabase.Server);
            dynamicParameters.Add("@databaseName", logDatabase.Database);
            dynamicParameters.Add("@databaseUser", serviceUser);
            dynamicParameters.Add("@role", role);
            dynamicParameters.Add("@correlationId", correlationId);

            using (SqlConnection conn = this.GetSqlConnection())
            {
                conn.Execute("cnfg_LogDatabases_GrantAccess", dynamicParameters, null, null, CommandType.StoredProcedure);
            }
        }

        public LogDatabase SelectActive()
        {
            // Returns null when the procedure finds no row.
            return Query(null, "cnfg_LogDatabases_SelectActive").FirstOrDefault();
        }

        public List<LogDatabase> SelectAllNoneActive(bool includeReadOnly)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            // includeReadOnly is always sent, so the procedure never falls back to a default for
            // it.
            dynamicParameters.Add("@includeReadOnly", includeReadOnly);

            return Query(dynamicParameters, "cnfg_LogDatabases_SelectAllNoneActive").ToList();
        }
    }
}
