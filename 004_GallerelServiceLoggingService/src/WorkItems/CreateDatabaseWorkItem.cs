/*
 * Decides on each run of this service work item whether a new log database is needed, and if so
 * deploys one from a DACPAC file and records it in the configuration storage. Run looks up the
 * active log database. When there is none it creates one: the very first database on the local
 * instance, or one that follows the record with the latest end date. Otherwise it asks
 * CreateIfTimeExceeded and then CreateIfSizeExceeded whether the split thresholds from the system
 * parameters are passed. Every creation path goes through CreateDatabase, which picks a unique
 * name and a storage location, calls Deploy (plus backup, join and seeding on the replicas inside
 * an availability group), checks the result with VerifyCreatedDatabase, grants roles and saves the
 * record. The constructor reads the system parameters once, and Run refreshes the availability
 * group fields before any helper reads them.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Common.Gallerel;
using VALRITO.Libraries.Common.Sql;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.SystemParameters;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Models.Generic.Base.SQL;
using ServerInstance = VALRITO.Libraries.Models.Update.Base.ServerInstance;
using VALRITO.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils;
using VALRITO.Libraries.Utils.Helpers;
using log4net;
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Dac;
using Newtonsoft.Json;
using Gallerel.Service.LoggingService.DeployDatabase.Gallerel.Service.UpdateService.DeployDatabase;
using Gallerel.Service.LoggingService.Exceptions;
using Gallerel.Service.LoggingService.Helpers;
using Gallerel.Service.LoggingService.Models;

namespace Gallerel.Service.LoggingService.WorkItems
{
    /// <summary>
    /// Holds the split thresholds, SQL Server details and availability group state that the
    /// constructor and Run fill in and that the creation methods read.
    /// </summary>
    internal class CreateDatabaseWorkItem : CoreServiceWorkItem
    {
        private static readonly ILog _log = LogManager.GetLogger(nameof(CreateDatabaseWorkItem));
        /// <summary>
        /// Reads and writes LogDatabase records: it finds the active one, lists all of them, checks
        /// linked servers, verifies and saves new databases and grants access.
        /// </summary>
        private readonly LogDatabasesManager logDatabasesManager;
        /// <summary>
        /// Whole-day threshold, parsed in the constructor and compared with the days elapsed since
        /// the active database's StartDate.
        /// </summary>
        private readonly int daysToSplitDatabaseOn;
        /// <summary>
        /// Size threshold in GB, compared as sizeToSplitDatabaseOn * 1024 MB; for example, 5 gives
        /// a limit of 5120 MB.
        /// </summary>
        private readonly int sizeToSplitDatabaseOn;

        /// <summary>
        /// Set at the start of every Run from GetAvailabilityGroup; false (and a null group) means
        /// a standalone instance.
        /// </summary>
        private bool _isAlwaysOnHighAvailabilityGroup;
        private AvailabilityGroup _alwaysOnHighAvailabilityGroup;
        /// <summary>
        /// Resolved during construction by UpdateSqlPackagePath, which can also write the
        /// discovered path back to the system parameter.
        /// </summary>
        private string _sqlPackagePath;
        private readonly MicrosoftSqlServerManager _microsoftSqlServerManager;

        /// <summary>
        /// The LogDatabaseRecovery parameter chooses between these two file names: FULL selects the
        /// Full variant, any other value selects the plain one.
        /// </summary>
        private const string GallerelLogDatabaseDacPacFileName = "Gallerel.LogDatabase.dacpac";
        private const string GallerelLogDatabaseFullDacPacFileName = "Gallerel.LogDatabase.Full.dacpac";
        /// <summary>
        /// Absolute path from GetDacPacPath; the file's existence is checked once, in the
        /// constructor.
        /// </summary>
        private readonly string _dacPacPath;

        /// <summary>
        /// Set when the linked server cannot be reached, when verification throws on a standalone
        /// instance, or when a first creation fails while no log database record exists. Run never
        /// clears it.
        /// </summary>
        public Exception CriticalErrorException { get; set; }
        /// <summary>
        /// Starts as a non-cloud localhost configuration and is replaced by the JSON from the
        /// SqlServer parameter when that parameter holds a non-null object.
        /// </summary>
        private SqlServerDetails _sqlServerDetails;
        /// <summary>
        /// TrustServerCertificate/Encrypt flags that Deploy writes into the connection string
        /// before every deployment.
        /// </summary>
        private readonly SqlPackageParams _sqlPackageParams;

        // 0: linked server
        // @databaseName: database name
        private const string SQLPROCGETDATABASESIZE = @"SELECT 
          database_name = DB_NAME(database_id)
        , log_size_mb = CAST(SUM(CASE WHEN type_desc = 'LOG' THEN size END) / 128 AS INT)
        , row_size_mb = CAST(SUM(CASE WHEN type_desc = 'ROWS' THEN size END) / 128 AS INT)
        , total_size_mb = CAST(SUM(size) / 128 AS INT)
    FROM [{0}].[master].[sys].[master_files] WITH(NOWAIT)
    WHERE DB_NAME(database_id) = @databaseName
        OR @databaseName IS NULL
    GROUP BY database_id";
        /// <summary>
        /// Cast once from the base settings; Deploy rewrites its ConnectionString, so later
        /// connections made through it carry the deploy flags.
        /// </summary>
        private readonly ExtendedServiceSettings _settings;

        /// <summary>
        /// Reads every system parameter up front, so a missing DACPAC file, an unparsable threshold
        /// or malformed JSON makes construction throw instead of failing later at run time.
        /// </summary>
        internal CreateDatabaseWorkItem(double interval, string currentUser,
            ref IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            _isRunning = false;
            WorkItemName = nameof(CreateDatabaseWorkItem);
            // An explicit cast, so settings of any other type throw InvalidCastException here.
            _settings = (ExtendedServiceSettings)settings;

            var daysToSplitDatabaseOnValue = systemParameterManager
                .GetByKey(SystemParameterKeys.DaysToSplitDatabaseOn).Value;
            var sizeToSplitDatabaseOnValue = systemParameterManager
                .GetByKey(SystemParameterKeys.SizeToSplitDatabaseOn).Value;
            var logDatabaseRecoveryValue = systemParameterManager
                .GetByKey(SystemParameterKeys.LogDatabaseRecovery).Value;

            // Runs before the integer checks, so a missing DACPAC file is the first error
            // reported.
            _dacPacPath = GetDacPacPath(logDatabaseRecoveryValue);

            UpdateSqlPackagePath();

            // A value such as "30" parses; a value like "30 days" or an empty one throws
            // ArgumentException that quotes the raw value.
            if (!int.TryParse(daysToSplitDatabaseOnValue, out daysToSplitDatabaseOn))
                throw new ArgumentException("DaysToSplitDatabaseOn is not a valid int, value='" +
                                            daysToSplitDatabaseOnValue + "'");
            if (!int.TryParse(sizeToSplitDatabaseOnValue, out sizeToSplitDatabaseOn))
                throw new ArgumentException("SizeToSplitDatabaseOn is not a valid int, value = '" +
                                            sizeToSplitDatabaseOnValue + "'");

            // Defaults used when the SqlServer parameter is blank or deserializes to null.
            _sqlServerDetails = new SqlServerDetails
            {
                IsCloudServer = false,
                Host = "localhost",
                LinkedServerName = "localhost",
                Server = "localhost"
            };

            _sqlPackageParams = new SqlPackageParams
            {
                SourceTrustServerCertificate = false,
                SourceEncryptConnection = false
            };

            // From database
            _sqlServerDetails = FetchAndDeserializeParameter(SystemParameterKeys.SqlServer, _sqlServerDetails);

            // An empty SqlPackageParams parameter keeps both flags false.
            _sqlPackageParams = FetchAndDeserializeParameter(SystemParameterKeys.SqlPackageParams, _sqlPackageParams);

            logDatabasesManager = new LogDatabasesManager(_settings.ConnectionString, CurrentUser);

            _microsoftSqlServerManager = new MicrosoftSqlServerManager(_settings.ConnectionString);
        }

        /// <summary>
        /// Re-entrancy flag: while one Run is still inside the try block, another call returns at
        /// once; the finally block resets it.
        /// </summary>
        private bool _isRunning;

        protected override void Run()
        {
            if (_isRunning) return;
            _isRunning = true;

            // The correlation id ties together every audit entry, grant and save made during this
            // run.
            var logAuditHelper = new LogAuditHelper("Logging Service", "Create Database Worker", null)
            {
                CorrelationId = SequentialGuid.NewSequentialGuid()
            };

            logAuditHelper.StartTimer();

            try
            {
                // 1. Check if any database has been created, and also, check if there's any database currently in use, and/or active
                // 2. if NOT, Create the first database
                // 3. if yes, check to see if time to create new one
                // 3.3 if yes, create new / else, skip
                // 4: Optional - Add user running the Logging Service to ADMIN role within each Log Database?

                string auditMessage;

                try
                {
                    // Refreshed on every run so that a change between a standalone instance and an
                    // availability group is picked up; CreateIfSizeExceeded, CreateDatabase and
                    // VerifyCreatedDatabase all read these two fields.
                    _alwaysOnHighAvailabilityGroup = _microsoftSqlServerManager.GetAvailabilityGroup();
                    _isAlwaysOnHighAvailabilityGroup = _alwaysOnHighAvailabilityGroup != null;

                    // A null result means no record is currently active, which leads to the
                    // create-immediately branch.
                    var activeLogDatabase = logDatabasesManager.SelectActiveLogDatabase();
                    if (activeLogDatabase == null)
                    {
                        // If we don't have an active database
                        // Verify, again, that we don't have an inactive database, then choose the one in the future and make it active
                        try
                        {
                            var infoMessage =
                                "Time to create a new Log Database. There is no active Log Database. This usually only occurs on the very first run (but it could also occur if a user modified, or added an end date to what was once the active Log database)";

                            _log.Info(infoMessage);

                            // Pick any database not yet expired (sanity check, we don't expect there to be any database expired here)
                            var inactiveLogDatabase = logDatabasesManager
                                .GetAll()
                                .OrderByDescending(lt => lt.EndDate)
                                .FirstOrDefault();

                            // No records at all means this is the first database, placed on the
                            // local instance. Otherwise the record with the latest EndDate is the
                            // one chained from, and its end date becomes the new start date.
                            if (inactiveLogDatabase == null)
                            {
                                // The data source of the service's own connection string is the
                                // server the first database is deployed on.
                                var builder = new SqlConnectionStringBuilder(_settings.ConnectionString);

                                // First one should not be on a remote server, but instead on the host we are installing Gallerel to
                                // However we should set the linked server name to: Server\instance if we are dealing with a named instance of SQL Server

                                // Make sure we don't have a multi subnet always on group connection
                                ServerInstance linkedServerName =
                                    _sqlServerDetails.LinkedServerName;
                                var server = (ServerInstance)builder.DataSource;

                                // Picks the linked server name. For a cloud server the parameter
                                // value is kept; inside an availability group the listener address
                                // without its port is used; for a named instance "localhost\" plus
                                // the instance name is used; otherwise the parameter value stays.
                                if (_sqlServerDetails.IsCloudServer == false)
                                {
                                    if (_isAlwaysOnHighAvailabilityGroup)
                                    {
                                        // Connecting using the Listener, honor this one and do not change the linked server name of the SQL instance
                                        linkedServerName = (ServerInstance)server.ToStringWithoutPortConfig();
                                    }
                                    else if (server.HasInstance())
                                    {
                                        // Get the fully qualified instance
                                        linkedServerName = (ServerInstance)("localhost\\" + server.GetInstance());
                                    }
                                }

                                _log.Debug(
                                    $"Settings for the new none active Log database, linked server: '{linkedServerName}'");

                                try
                                {
                                    // Checked before deploying, so an unreachable linked server
                                    // stops the run before any database is created.
                                    logDatabasesManager.VerifyLinkedServer(linkedServerName);
                                }
                                catch (Exception ex)
                                {
                                    // Wrapped and stored as the critical error, then rethrown to
                                    // the catch below and on to Run's outer catch.
                                    CriticalErrorException = new Exception(
                                        $"There is a critical problem accessing The SQL instance using the Linked Server '{linkedServerName}'",
                                        ex);
                                    throw CriticalErrorException;
                                }

                                // The start is midnight of the day one week before now, so the
                                // first database also covers the previous seven days.
                                // firstDatabase suppresses the initial "Creating" audit entry.
                                CreateDatabase(server, linkedServerName, logAuditHelper,
                                    startTime: DateTimes.StartOf(DateTime.Now.AddDays(-7), DateTimes.Unit.Day),
                                    firstDatabase: true);
                            }
                            else
                            {   
                                // The record's full server name serves as both the deploy target
                                // and the linked server, its EndDate becomes the new start time,
                                // and its remote flag is passed on. CreateDatabase still clears
                                // that flag for localhost or ".".
                                CreateDatabase(inactiveLogDatabase.GetFullServerName(), inactiveLogDatabase.GetFullServerName(),
                                               logAuditHelper, inactiveLogDatabase.EndDate, isRemoteServer: inactiveLogDatabase.IsRemoteServer);
                            }

                            // Saved with Unknown status because this branch reports that the check
                            // ran, not how it turned out.
                            auditMessage = "Checks whether new log database should be created, or not";

                            _log.Info(auditMessage);

                            auditManager.Save(logAuditHelper.CreateLog(auditMessage,
                                LogAuditStatus.Unknown, LogAuditLevel.Normal));

                        }
                        catch (Exception ex)
                        {   
                            // CountAll("") of zero means no log database is recorded at all, so
                            // the failure is kept as the critical error before rethrowing.
                            if (logDatabasesManager.CountAll("") == 0)
                            {
                                // Save for now as critical exception
                                CriticalErrorException = ex;
                            }

                            throw;
                        }

                        // Leaves after handling the missing active database, so the split checks
                        // wait for the next run.
                        return;
                    }

                    // The active record's full server name becomes the deploy target for either
                    // split.
                    var serverInstanceToDeployDbOn =
                        (ServerInstance)activeLogDatabase.GetFullServerName();
                    // Stays empty only when the time check creates a database and returns before
                    // the size check runs.
                    var readOnlySize = string.Empty;

                    // The || short-circuits, so the size check runs only when the time check
                    // created nothing, and at most one database is created per run.
                    if (CreateIfTimeExceeded(logAuditHelper, activeLogDatabase, serverInstanceToDeployDbOn,
                            out var daysElapsed) ||
                        CreateIfSizeExceeded(logAuditHelper, activeLogDatabase, serverInstanceToDeployDbOn, out readOnlySize))
                        return;

                    // Written when neither split applies; the size limit is reported in MB, for
                    // example 5 GB shows as 5120 MB.
                    auditMessage =
                        $"The system skipped creating a new Log Database as none of the split conditions qualifies. The current size is {readOnlySize} MB. {daysElapsed} days have passed since the start of the current active database ({activeLogDatabase.Database}@{activeLogDatabase.Server}). System Parameters for the split conditions are {sizeToSplitDatabaseOn * 1024} MB / {daysToSplitDatabaseOn} days";

                    _log.Info(auditMessage);

                    auditManager.Save(logAuditHelper.CreateLog(auditMessage,
                        LogAuditStatus.Success, LogAuditLevel.Normal));
                }
                catch (Exception ex)
                {
                    // Every failure, including those rethrown from the inner blocks, ends here; it
                    // is logged and audited as Failed but not rethrown, so Run itself does not
                    // throw.
                    auditMessage = $"An error occurred while checking/creating the Log database, exception: '{ex.Message}'";
                    _log.Error(auditMessage, ex);
                    auditManager.Save(logAuditHelper.CreateLog(auditMessage, LogAuditStatus.Failed, LogAuditLevel.ElevatedError));
                }
            }
            finally
            {
                // Always reset, so a failed run does not block later ones.
                _isRunning = false;
            }
        }

        /// <summary>
        /// Returns defaultValue when the parameter is missing, blank or the JSON literal null;
        /// invalid JSON makes JsonConvert throw, which propagates to the caller.
        /// </summary>
        private T FetchAndDeserializeParameter<T>(string systemParameterKey, T defaultValue) where T : class
        {
            var parameter = systemParameterManager.GetByKey(systemParameterKey);
            if (parameter != null && !string.IsNullOrWhiteSpace(parameter.Value))
            {
                _log.Debug(systemParameterKey + ": " + parameter.Value);
                var value = JsonConvert.DeserializeObject<T>(parameter.Value);
                // Deserializing "null" yields null, which falls back to the default.
                if (value == null)
                {
                    value = defaultValue;
                }
                return value;
            }

            _log.Debug(systemParameterKey + " is null or empty. Using default value.");
            return defaultValue;
        }

        /// <summary>
        ///     Checks whether the current log database should be split, which happens when the database size
        ///     has been exceeded
        /// </summary>
        /// <param name="logAuditHelper"></param>
        /// <param name="logDatabase"></param>
        /// <param name="serverToDeployDbOn"></param>
        /// <param name="readSize">The size of the database in MB</param>
        /// <returns></returns>
        private bool CreateIfSizeExceeded(LogAuditHelper logAuditHelper, LogDatabase logDatabase, string serverToDeployDbOn, out string readSize)
        {
            // Stays empty when the query returns no rows, and exceeded then stays false.
            readSize = string.Empty;
            var exceeded = false;

            // Get the name of the server.
            // Fully qualified instance name for remote/cloud server.
            // Node name for replicas inside always on high availability group.
            using (var conn = new SqlConnection(_settings.ConnectionString))
            {
                // The query reads sys.master_files through a four-part name, so the connection
                // itself goes to the configuration server and the target is reached by the linked
                // server name.
                conn.Open();

                // Calculate the current size of the data and logfile for the current database
                var server = logDatabase.Server;

                // The checks run in order, so the availability group primary overrides the cloud
                // host, which overrides the stored server name.
                if (logDatabase.IsCloudServer != null && logDatabase.IsCloudServer.Value)
                {
                    server = logDatabase.Host;
                }

                if (_isAlwaysOnHighAvailabilityGroup)
                { 
                    server = _alwaysOnHighAvailabilityGroup.GetPrimaryReplica().ServerName;
                }

                // The server name is placed inside brackets in the four-part name; doubling "]"
                // keeps a name containing that character inside its brackets.
                using (var command = new SqlCommand(
                    string.Format(SQLPROCGETDATABASESIZE, server?.Replace("]", "]]")), conn))
                {
                    // A null database name is sent as DBNull, and the "@databaseName IS NULL"
                    // clause then matches every database.
                    command.Parameters.AddWithValue("@databaseName", (object)logDatabase.Database ?? DBNull.Value);
                    var reader = command.ExecuteReader();

                    // The query groups by database_id, so there is one row per matching database;
                    // if several rows come back, exceeded reflects only the last one.
                    while (reader.Read())
                    {
                        // Column 2 is row_size_mb, the data files only, with the log excluded.
                        // sys.master_files counts 8 KB pages, so /128 gives MB. For example,
                        // 655360 pages is 5120 MB, which does not exceed a 5 GB limit (5120 MB),
                        // while one more MB would.
                        readSize = reader[2].ToString();
                        if (int.Parse(reader[2].ToString()) > sizeToSplitDatabaseOn * 1024) // MB
                            exceeded = true;
                        else
                            exceeded = false;
                    }
                }
            }

            if (exceeded)
            {
                var verbose =
                    $"Time to create a new Log Database. The size of the current Log Database is '{readSize}' MB, which is greater than the value for system parameter 'sizeToSplitDatabaseOn': '{sizeToSplitDatabaseOn * 1024}' MB";
                _log.Info(verbose);
                auditManager.Save(logAuditHelper.CreateLog(verbose,
                    LogAuditStatus.Information, LogAuditLevel.Normal));

                // Deploys to the target chosen by Run, with the record's Server as the linked
                // server. No start time is passed, so the new database starts at the hour boundary
                // computed in CreateDatabase.
                CreateDatabase(serverToDeployDbOn, logDatabase.Server, logAuditHelper, isRemoteServer: logDatabase.IsRemoteServer);

                // true tells Run a database was created, so it skips the "skipped" audit entry.
                return true;
            }

            return false;
        }


        /// <summary>
        ///     Returns whether Creates a new database if the number of days since before exceeds the value specified in
        ///     the storage
        /// </summary>
        /// <param name="logAuditHelper"></param>
        /// <param name="logDatabase"></param>
        /// <param name="serverToDeployDbOn"></param>
        /// <param name="dateDiff"></param>
        /// <returns></returns>
        private bool CreateIfTimeExceeded(LogAuditHelper logAuditHelper, LogDatabase logDatabase, string serverToDeployDbOn, out int dateDiff)
        {
            var verbose = string.Empty;
            // UTC now, so StartDate is compared as a UTC value.
            var now = DateTime.UtcNow;
            var dateCreated = logDatabase.StartDate;
            var spanDate = now.Subtract(dateCreated);
            // TimeSpan.Days truncates, so 29 days and 23 hours counts as 29 and does not meet a
            // 30-day threshold. The check below also requires that no other database covers the
            // next day (now to now plus one day); if one does, nothing is created.
            dateDiff = spanDate.Days;

            // Sanity check, make sure we don't already have another active or future database, and that the end date has passed
            if (dateDiff >= daysToSplitDatabaseOn &&
                logDatabasesManager.SelectLogDatabasesInInterval(now, now.AddDays(1), true)
                    .Where(db => db.LogDatabaseId != logDatabase.LogDatabaseId).ToList().Count == 0)
            {
                verbose =
                    $"Time to create a new Log Database. '{dateDiff}' days elapsed since the date of creation '{dateCreated}' which is greater than the system parameter value for the days to split: '{daysToSplitDatabaseOn}'";
                _log.Info(verbose);
                auditManager.Save(logAuditHelper.CreateLog(verbose,
                    LogAuditStatus.Information, LogAuditLevel.Normal));

                // No start time is passed, so CreateDatabase uses the current time plus ten
                // minutes, floored to the hour.
                CreateDatabase(serverToDeployDbOn, isRemoteServer: logDatabase.IsRemoteServer, linkedServer: logDatabase.Server, logAuditHelper: logAuditHelper);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the path for the DACPAC File used to create new databases
        /// </summary>
        /// <param name="logDatabaseRecoveryValue"></param>
        /// <returns></returns>
        private static string GetDacPacPath(string logDatabaseRecoveryValue)
        {

            // The file is looked up next to the entry assembly. It is the Full variant when
            // Strings.Compare matches "FULL" with the recovery parameter.
            var dacDpacFilePath = Path.Combine(
                Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!,
                Strings.Compare("FULL", logDatabaseRecoveryValue) ? GallerelLogDatabaseFullDacPacFileName : GallerelLogDatabaseDacPacFileName);

            // A missing file throws ArgumentException; when running interactively as a console the
            // message is also printed in red.
            if (!File.Exists(dacDpacFilePath))
            {
                var exceptionMessage =
                    $"Cannot create a new Log Database. The .DACPAC file does not exist, or is not accessible. Path: '{dacDpacFilePath}'.";

                if (Environment.UserInteractive)
                {
                    ConsoleApp.WriteLine(exceptionMessage, ConsoleColor.Red);
                }

                throw new ArgumentException(exceptionMessage);
            }

            return dacDpacFilePath;

        }

        /// <summary>
        ///     Does verifying and .DACPAC installation and updates .Config DACPAC with correct names
        /// </summary>
        /// <param name="serverInstance"></param>
        /// <param name="linkedServer"></param>
        /// <param name="logAuditHelper"></param>
        /// <param name="startTime"></param>
        /// <param name="firstDatabase"></param>
        /// <param name="isRemoteServer"></param>
        public void CreateDatabase(ServerInstance serverInstance, ServerInstance linkedServer
                                   , LogAuditHelper logAuditHelper, DateTime? startTime = null, bool firstDatabase = false, bool isRemoteServer = true)
        {
            // Skipped for the first database; every other creation writes this entry before
            // anything is deployed.
            if (!firstDatabase)
                auditManager.Save(
                    $"Gallerel Logging Service: Creating a new Gallerel Log database on server '{serverInstance}'", LogAuditLevel.Normal);

            // _dacPacPath is already absolute, and Path.Combine returns its second argument when
            // that argument is rooted, so this resolves to _dacPacPath.
            var dacDpacFilePath = Path.Combine(
                Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!, _dacPacPath);
            // Declared outside the try so the catch message can name the database; it is still
            // empty if the failure happens before a name is chosen.
            var newDatabaseName = string.Empty;

            try
            {
                var logServiceUsers = Array.Empty<string>();
                var sysParamLogServiceUsers = systemParameterManager.GetByKey(SystemParameterKeys.ImLogServiceUsers).Value;
                if (sysParamLogServiceUsers != null)
                {
                    // Semicolon-separated list; "a;b;" gives "a", "b" and an empty entry, and the
                    // grant loop skips blank entries.
                    logServiceUsers = sysParamLogServiceUsers.Split(';');
                }
                var logServiceUsersRoles = Array.Empty<string>();
                var sysParamLogServiceUsersRoles = systemParameterManager.GetByKey(SystemParameterKeys.ImLogAccessRoles).Value;
                if (sysParamLogServiceUsersRoles != null)
                {
                    logServiceUsersRoles = sysParamLogServiceUsersRoles.Split(';');
                }

                // The UTC creation time supplies the {year}, {month} and {day} tokens of the name
                // template.
                var dateCreated = DateTime.UtcNow;
                var existingDatabaseNames = logDatabasesManager.GetAll().Select(lt => lt.Database)
                    .ToList();
                var datetimeTemplateNameForDatabase =
                    systemParameterManager.GetByKey(SystemParameterKeys.LogDatabaseName).Value;

                // Each token is replaced everywhere it appears: the year as four digits and the
                // month and day as two digits, so month 3 becomes "03".
                if (datetimeTemplateNameForDatabase.IndexOf("{year}") >= 0)
                    datetimeTemplateNameForDatabase =
                        datetimeTemplateNameForDatabase.Replace("{year}", dateCreated.Year.ToString("d4"));
                if (datetimeTemplateNameForDatabase.IndexOf("{month}") >= 0)
                    datetimeTemplateNameForDatabase =
                        datetimeTemplateNameForDatabase.Replace("{month}", dateCreated.Month.ToString("d2"));
                if (datetimeTemplateNameForDatabase.IndexOf("{day}") >= 0)
                    datetimeTemplateNameForDatabase =
                        datetimeTemplateNameForDatabase.Replace("{day}", dateCreated.Day.ToString("d2"));

                // Tries the template result first and then appends _1, _2 and so on. If both the
                // base name and base_1 are taken, in storage or in sys.databases on the connection
                // string's server, the name becomes base_2.
                var databaseName = datetimeTemplateNameForDatabase;
                var increment = 1;

                // Continue looping until we have a unique name
                while (existingDatabaseNames.Any(lt => lt == databaseName) ||
                       DatabaseExists(databaseName))
                {
                    databaseName = $"{datetimeTemplateNameForDatabase}_{increment}";
                    increment++;
                }

                newDatabaseName = databaseName;

                // Optional JSON list of storage locations; when it is blank, dbConfig stays null
                // and the DACPAC gets "null" for each custom path.
                var sysParamLogLocations = systemParameterManager.GetByKey(SystemParameterKeys.ImLogLocations);
                DatabaseConfiguration dbConfig = null;
                DatabaseLocations dbLocations = null;

                if (!string.IsNullOrWhiteSpace(sysParamLogLocations.Value))
                {
                    dbLocations = JsonConvert.DeserializeObject<DatabaseLocations>(sysParamLogLocations.Value);
                    if (dbLocations != null && dbLocations.Configurations?.Count > 0)
                    {
                        // Round-robin over Order. It takes the smallest Order above
                        // LastOrderDeployed, else the smallest below it, else the first entry.
                        // With orders 1, 2, 3 and a last value of 3 it picks 1; with a last value
                        // of 1 it picks 2. A single configuration is always used and leaves the
                        // last value unchanged.
                        var nowOrderToDeploy = dbLocations.LastOrderDeployed;
                        if (dbLocations.Configurations.Count > 1)
                        {
                            var gtbLastOrder =
                                dbLocations.Configurations.Where(dl => dl.Order > dbLocations.LastOrderDeployed)
                                    .ToList();
                            if (gtbLastOrder.Count > 0)
                            {
                                nowOrderToDeploy = gtbLastOrder.Min(dl => dl.Order);
                                dbConfig = gtbLastOrder.First(df => df.Order == nowOrderToDeploy);
                            }
                            else
                            {
                                var ltbLastOrder = dbLocations.Configurations
                                    .Where(dl => dl.Order < dbLocations.LastOrderDeployed).ToList();
                                if (ltbLastOrder.Count > 0)
                                {
                                    nowOrderToDeploy = ltbLastOrder.Min(dl => dl.Order);
                                    dbConfig = ltbLastOrder.First(df => df.Order == nowOrderToDeploy);
                                }
                                else
                                {
                                    dbConfig = dbLocations.Configurations.First();
                                }
                            }
                        }
                        else
                        {
                            dbConfig = dbLocations.Configurations.Single();
                        }

                        // Changed only in memory here; it is written back after the new database
                        // is verified and saved.
                        dbLocations.LastOrderDeployed = nowOrderToDeploy;
                    }
                }

                // In an availability group the database is deployed to the primary replica, not to
                // serverInstance, and then set to full recovery, backed up, added to the group
                // and, for secondaries seeded manually, restored and joined.
                if (_isAlwaysOnHighAvailabilityGroup)
                {
                    var backupPath = systemParameterManager.GetByKey(SystemParameterKeys.AvailabilityGroupBackupPath).Value;
                    var primary = (ServerInstance)_alwaysOnHighAvailabilityGroup.GetPrimaryReplica().ServerName;

                    Deploy(primary, newDatabaseName, dacDpacFilePath, dbConfig);

                    // Make sure we use the Full Recovery Model so Logging Service can backup the newly created database
                    new LogDatabases(_settings.ConnectionString, CurrentUser).SetRecoveryFull(new LogDatabase { Server = primary, Database = newDatabaseName }, logAuditHelper.CorrelationId);


                    // The returned backup file name is used to restore the database on manually
                    // seeded secondaries.
                    var fileName = _microsoftSqlServerManager.AvailabilityGroupBackupDatabaseOnPrimary(_alwaysOnHighAvailabilityGroup, newDatabaseName, backupPath);

                    // Add database to Availability group
                    _microsoftSqlServerManager.AvailabilityGroupAddDatabaseOnPrimary(_alwaysOnHighAvailabilityGroup, newDatabaseName);

                    // Check if we have any secondary replica with SeedingMode equal to Manual
                    if (_alwaysOnHighAvailabilityGroup.GetSecondaryReplicas().Any(r => r.SeedingMode == SeedingMode.MANUAL))
                    {
                        // Wait a few seconds before trying to join on secondary replicas
                        Thread.Sleep(2500);

                        // Run RESTORE FROM DATABASE ON ALL SECONDARIES
                        _microsoftSqlServerManager.AvailabilityGroupBackupRestoreDatabaseOnSecondary(_alwaysOnHighAvailabilityGroup, newDatabaseName, backupPath, fileName);

                        // Run JOIN on all secondaries
                        _microsoftSqlServerManager.AvailabilityGroupAddDatabaseOnSecondary(_alwaysOnHighAvailabilityGroup, newDatabaseName);
                    }
                    // Deployment with sqlpackage does not register the DACPAC on the replicas, do it manually so we can see it when browsing in SSMS (Management Studio)
                    _microsoftSqlServerManager.RegisterDacpacOnAllReplicas(_alwaysOnHighAvailabilityGroup, newDatabaseName);
                }
                else
                {
                    // Standalone instance: deploys directly to the requested server.
                    Deploy(serverInstance, newDatabaseName, dacDpacFilePath, dbConfig);
                }

                var builder = new SqlConnectionStringBuilder(_settings.ConnectionString);

                // A linked server host of "localhost" or "." marks the record as local, whatever
                // isRemoteServer was passed.
                if (Strings.Compare(linkedServer.GetHost(), "localhost", true) || Strings.Compare(linkedServer.GetHost(), ".", true))
                {
                    isRemoteServer = false;
                }

                // The host comes from the SqlServer parameter, not from the server the database
                // was deployed to.
                var host = _sqlServerDetails.Host;

                // Server records the serverInstance argument, even in the availability group path
                // where deployment targeted the primary.
                var newLogDatabase = new LogDatabase
                {
                    Host = host,
                    Server = serverInstance,
                    IsRemoteServer = isRemoteServer,
                    IsReadOnly = false,
                    Database = newDatabaseName,
                    Description = string.Empty,
                    IsCloudServer = _sqlServerDetails.IsCloudServer
                };

                _log.Info("New Log Database: '" + newLogDatabase.DatabaseOnServerToString() + "'");

                // Without a start time the database starts at the hour after now plus ten minutes,
                // floored: 14:55 becomes 15:05 and then 15:00, while 14:40 becomes 14:50 and then
                // 14:00.
                newLogDatabase.StartDate = DateTimes.StartOf(startTime ?? DateTime.UtcNow.AddMinutes(10),
                    DateTimes.Unit.Hour);

                // VerifyCreatedDatabase either returns true or throws, so a failed check skips the
                // grants and the save and goes to the catch below.
                if (VerifyCreatedDatabase(newLogDatabase))
                {
                    string verbose;
                    // 5. Make sure we grant access to specified users
                    if (logServiceUsers.Any() && logServiceUsersRoles.Any())
                    {
                        foreach (var serviceLogUser in logServiceUsers)
                        {
                            if (!string.IsNullOrWhiteSpace(serviceLogUser))
                            {
                                if (!Strings.Compare(serviceLogUser, CurrentUser))
                                {
                                    foreach (var serviceLogUserRole in logServiceUsersRoles)
                                    {
                                        if (!string.IsNullOrWhiteSpace(serviceLogUserRole))
                                        {
                                            try
                                            {
                                                logDatabasesManager.GrantServicesAccess(newLogDatabase,
                                                    serviceLogUser, serviceLogUserRole, logAuditHelper.CorrelationId);

                                                _log.Info("Granted the Role: '" + serviceLogUserRole +
                                                          "', to User: '" + serviceLogUser +
                                                          "' the access for the database: " + newLogDatabase.Database);
                                            }
                                            catch (Exception e)
                                            {
                                                verbose =
                                                    "Failed to grant the role: " + serviceLogUserRole +
                                                    ", to user: " + serviceLogUser +
                                                    " access for the database " + newLogDatabase.Database;

                                                auditManager.Save(logAuditHelper.CreateLog(verbose,
                                                    LogAuditStatus.Information, LogAuditLevel.ElevatedCritical));
                                                _log.Error(verbose,
                                                    e);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    verbose = "Skip granting user " + serviceLogUser + " access for database " +
                                              newLogDatabase.Database +
                                              ", since the user created the database and will now become the owner";
                                    auditManager.Save(logAuditHelper.CreateLog(verbose,
                                        LogAuditStatus.Information, LogAuditLevel.Normal));
                                    _log.Info(verbose);
                                }
                            }
                        }
                    }

                    // 6. Save the new Log Database to the Storage
                    _log.Info("Saving the new Log Database: '" + JsonConvert.SerializeObject(newLogDatabase) +
                              "'");
                    // The record is stored only after deployment and verification have succeeded,
                    // so a failed creation leaves no entry behind.
                    logDatabasesManager.Save(newLogDatabase, logAuditHelper.CorrelationId);

                    // Persists the advanced LastOrderDeployed only now, so a failed creation does
                    // not move the round-robin forward.
                    if (dbLocations != null)
                    {
                        sysParamLogLocations.Value = JsonConvert.SerializeObject(dbLocations);
                        systemParameterManager.Save(sysParamLogLocations, logAuditHelper.CorrelationId);
                    }

                    verbose =
                        $"Finished creating a new Gallerel Log Database '{newDatabaseName}' on server '{serverInstance}'";

                    _log.Info(verbose);
                    auditManager.Save(logAuditHelper.CreateLog(verbose, LogAuditStatus.Success,
                        LogAuditLevel.Normal));
                }
            }
            catch (Exception ex)
            {
                var innerExceptionMessage = $"Exception: '{ex.Message}'";
                var innerException = ex.InnerException;
                while (innerException != null)
                {
                    innerExceptionMessage += $", InnerException: '{innerException.Message}'";
                    innerException = innerException.InnerException;
                }

                var errorMessage =
                    $"Error creating the new Gallerel Log Database '{newDatabaseName}' on server '{serverInstance}'";
                // Logs and audits the failure and then rethrows, so callers (and Run's outer
                // catch) see the original exception.
                LogFatal(errorMessage, ex);

                auditManager.Save(logAuditHelper.CreateLog(errorMessage, LogAuditStatus.Failed,
                    LogAuditLevel.ElevatedCritical));

                // Rethrow so deployment fails and can be handled
                throw;
            }
        }

        /// <summary>
        ///     Verifies that the new Log Database can be used
        /// </summary>
        /// <param name="logDatabase"></param>
        /// <returns></returns>
        private bool VerifyCreatedDatabase(LogDatabase logDatabase)
        {
            var isAvailable = false;
            var isConsistent = false;

            // Inside an availability group, exceptions from IsAvailable are only logged and leave
            // isAvailable false; on a standalone instance, exceptions from IsAvailableOnCreate
            // become the critical error and are rethrown.
            if (_isAlwaysOnHighAvailabilityGroup)
            {
                var primaryReplica = _alwaysOnHighAvailabilityGroup.GetPrimaryReplica();

                // Make sure we do not call VALRITO.Libraries.Utils.Helpers.DatabaseHelpers.IsAlwaysOn
                // as it will throw a connection timed out exception.
                // The reason is that at this point, the new database exist on the primary only, and is
                // not yet joined on the secondarie.

                try
                {
                    isAvailable = logDatabasesManager.IsAvailable(logDatabase);
                }
                catch (Exception primaryReplicaException)
                {
                    _log.Error(
                        $"Check database: '{logDatabase.Database}' on primary replica : '{logDatabase.Server}' failed",
                        primaryReplicaException);
                }

                // Consistency is checked only on a database that answered as available.
                if (isAvailable)
                {
                    isConsistent = logDatabasesManager.IsConsistent(logDatabase);
                }

                _log.Debug(
                    $"Check database: '{logDatabase.Database}' on primary replica : '{primaryReplica.ServerName}', IsAvailable: {isAvailable}, IsConsistent: {isConsistent}");
            }
            else
            {
                try
                {
                    isAvailable = logDatabasesManager.IsAvailableOnCreate(logDatabase);
                }
                catch (Exception e)
                {
                    var innerExceptionMessage =
                        $"The Log Database cannot be verified. This is a critical error. Log Database: {logDatabase.DatabaseOnServerToString()}";
                    _log.Error(innerExceptionMessage, e);

                    CriticalErrorException = new Exception(innerExceptionMessage, e);

                    throw CriticalErrorException;
                }

                if (isAvailable)
                {
                    isConsistent = logDatabasesManager.IsConsistent(logDatabase);
                }
            }

            // Returns only true; any other outcome throws LogDatabaseException carrying the
            // record, which stops CreateDatabase before the save.
            if (isAvailable && isConsistent) return true;
            throw new LogDatabaseException($"The newly created database could not be used and was therefore NOT added to the configuration database, {logDatabase.DatabaseOnServerToString()}, IsAvailable: {isAvailable}, IsConsistent: {isConsistent}") { LogDatabase = logDatabase };
        }

        public void Deploy(string server, string newDatabaseName, string dacPacPath,
                           DatabaseConfiguration databaseConfiguration)
        {
            // Console output appears only in interactive mode, and "." is shown as localhost.
            if (Environment.UserInteractive)
            {   
                string localHostName = server == "." ? "localhost" : server;

                Console.WriteLine("");
                Console.WriteLine("Deploying a new Gallerel Log database: '" + newDatabaseName + "' on server: '" + localHostName + "'");
            }

            // Overwrites the shared settings' connection string with the deploy flags, so this and
            // every later connection made through _settings uses them.
            try
            { 
                // Update connection string to work in "Cloud" environments
                _settings.ConnectionString =
                    DatabaseHelper.SetSqlDeployParams(_settings.ConnectionString, _sqlPackageParams.SourceTrustServerCertificate, _sqlPackageParams.SourceEncryptConnection);
            }
            catch (Exception e)
            {
                _log.Error("Failed to update the connection string with the new values for 'TrustServerCertificate' and 'Encrypt'", e);
                throw;
            }

            // Deploys newDatabaseName from the DACPAC using the service connection string; the
            // lambda builds the deploy options, including the SQLCMD variables the DACPAC expects.
            string output = global::Gallerel.Service.LoggingService.DeployDatabase.Gallerel.Service.UpdateService.DeployDatabase.Deployer.DeployWithSqlPackage(_settings.ConnectionString, newDatabaseName, dacPacPath, () =>
            { 
                var dacOptions = new DacDeployOptions
                {
                    RegisterDataTierApplication = true, // Must be set to true otherwise the DACPAC will not register on Availabilit Group(s)
                    BlockOnPossibleDataLoss = false,
                    BlockWhenDriftDetected = false,
                    PopulateFilesOnFileGroups = false  // Will failif we change from/to FILESTREAM to/from MEMORY_OPTIMIZED_DATA
                };

                // Passes the IsCloudServer variable only for cloud servers.
                if (_sqlServerDetails.IsCloudServer)
                {
                    dacOptions.SqlCommandVariableValues.Add("IsCloudServer", "true");
                }

                // Send SQL variables to DACPAC deployment
                
                dacOptions.SqlCommandVariableValues.Add("CustomPathData", databaseConfiguration?.CustomPathData ?? "null");
                // A missing configuration or path is passed as the literal text "null", so each
                // variable always has a value.
                dacOptions.SqlCommandVariableValues.Add("CustomPathImagedata", databaseConfiguration?.CustomPathImagedata ?? "null");
                dacOptions.SqlCommandVariableValues.Add("CustomPathIndex", databaseConfiguration?.CustomPathIndex ?? "null");

                return dacOptions;
            });
            
            if (Environment.UserInteractive)
            {
                Console.WriteLine(output);
                Console.WriteLine("");
            }

            // Success is judged only by both completion phrases appearing in the tool output;
            // anything else is logged as fatal and thrown.
            if (output.Contains("Updating database (Complete)") && output.Contains("Successfully published database"))
            {
                _log.Info("Created database\r\n" + output);
            }
            else
            {
                // Throw error
                LogFatal("Failed to create the database\r\n" + output, null);

                // Dig out the important part shown after *** Could not deploy package.

                var notDeployedString = "*** Could not deploy package.";
                // Keeps only the text after the marker. When the marker ends the output, the start
                // index equals the length and the whole output is kept instead.
                var indexStartOfRealError = output.IndexOf(notDeployedString) + notDeployedString.Length;
                var reduceOutput = output;
                if (indexStartOfRealError < output.Length)
                {
                    reduceOutput = output.Substring(indexStartOfRealError);
                }

                throw new LogDatabaseException(
                    "Failed to create the database. The information about the new Log Database was therefore NOT added to the Config database, Log database: '" +
                    newDatabaseName + "' on server: '" + server + "'\r\nError:" + reduceOutput);
            }
        }

        /// <summary>
        /// Updates _sqplPackagePath if found on the server. 
        /// </summary>
        private void UpdateSqlPackagePath()
        {
            // Uses the SqlPackageExecutable parameter when it points to an existing file;
            // otherwise searches the machine with IMDatabase.FindSqlPackage and saves the result
            // only when it differs. If the path is still unusable, it logs an error but does not
            // throw.
            var sqlPackagePath = systemParameterManager.GetByKey(SystemParameterKeys.SqlPackageExecutable);

            _sqlPackagePath = sqlPackagePath.Value;

            if (string.IsNullOrEmpty(_sqlPackagePath) || !File.Exists(_sqlPackagePath))
            {
                var tempSQLPackagePath = _sqlPackagePath;
                _sqlPackagePath = IMDatabase.FindSqlPackage(Environment.MachineName);

                if (_sqlPackagePath != tempSQLPackagePath)
                {
                    sqlPackagePath.Value = _sqlPackagePath;
                    systemParameterManager.Save(sqlPackagePath, SequentialGuid.NewSequentialGuid());
                }
            }

            if (string.IsNullOrWhiteSpace(_sqlPackagePath) || !File.Exists(_sqlPackagePath))
            {
                _log.Error("SystemParameter 'SqlPackageExecutable' is either empty, or the file is not accessible!");
            }
        }

        /// <summary>
        ///  Returns whether <paramref name="databaseName"/> exists, or not.
        /// </summary>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        private bool DatabaseExists(string databaseName)
        {
            // COUNT(1) by name on the server of the service's connection string; if TryParse
            // fails, the count stays 0 and the result is false.
            var returnValue = 0;

            using (var conn = new SqlConnection(_settings.ConnectionString))
            {
                conn.Open();

                using (var command =
                    new SqlCommand("SELECT COUNT(1) FROM sys.databases WHERE name = @name", conn))
                {
                    command.Parameters.AddWithValue("@name", databaseName);
                    int.TryParse(command.ExecuteScalar().ToString(), out returnValue);
                }

                conn.Close();
            }

            return returnValue >= 1;
        }
    }
}
