/*
 * Runs SQL Server administration against one connection string: reading availability group
 * topology by listener name, checking connectivity and whether a database exists, reading and
 * writing msdb sysdac_instances rows, finding default directories, and backing up, restoring,
 * adding and removing databases in an availability group. Each method opens and disposes its own
 * connection from the base class's GetSqlConnection. Most methods append the exact T-SQL they run
 * to a shared log list before executing, which callers read or drain. Restore on a secondary
 * expects the .bak and .trn files that backup on the primary writes, and joining a secondary needs
 * the database left restoring by that NORECOVERY restore.
 */
using Dapper;
using VALRITO.Libraries.Common.Sql.DAL.Base;
using VALRITO.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;
using VALRITO.Models.Generic.Diagnostics;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VALRITO.Libraries.Common.Sql.DAL
{
    class MicrosoftSqlServers : DataAccess
    {
        /// <summary>
        /// Shared log of statements run by this instance. Each entry holds the local time, the
        /// connection string as logger and the statement text. It grows until DequeLogMessage
        /// replaces it.
        /// </summary>
        List<LogMessage> _sqlQueries = new List<LogMessage>();

        public MicrosoftSqlServers(string connectionString) :
            base(connectionString: connectionString)
        {
        }

        /// <summary>
        /// Returns the live list, not a copy, so later calls keep adding to what the caller holds.
        /// </summary>
        internal virtual List<LogMessage> GetLogMessage()
        {
            return _sqlQueries;
        }

        internal virtual List<LogMessage> DequeLogMessage()
        {
            var response = _sqlQueries;
            // Swaps in a new list instead of clearing, so the returned list keeps its entries and
            // later statements go only into the new one.
            _sqlQueries = new List<LogMessage>();
            return response;
        }

        /// <summary>
        /// Returns null when no listener matches or the server lacks availability group support. If
        /// rows for more than one group come back, only the last group is returned.
        /// </summary>
        internal AvailabilityGroup SelectAvailabilityGroup(string listenerName)
        {
            // The major version comes from the text before the first dot, e.g. '15.0.2000.5' gives
            // 15, which passes the >= 13 check. A trailing instance suffix is stripped from the
            // listener name: 'AGL1\INST' on instance INST becomes 'AGL1'. The unsupported branch
            // returns zero rows with matching column names, so the mapping callback never runs.
            var tsql = @"
DECLARE @tsql NVARCHAR(MAX), @paramDef NVARCHAR(MAX), @agSupport INT, @version NVARCHAR(128), @instanceName NVARCHAR(128)
SET @version = CAST(SERVERPROPERTY('ProductVersion') AS NVARCHAR)
SET @version = CAST(SUBSTRING(@version, 1, CHARINDEX('.', @version) - 1) AS INT)
SELECT @agSupport = CAST(SERVERPROPERTY ('IsHadrEnabled') AS INT)
SET @instanceName = CAST(SERVERPROPERTY('InstanceName') AS NVARCHAR(128))
IF @instanceName IS NOT NULL AND LTRIM(RTRIM(@instanceName)) <> ''
BEGIN
    IF RIGHT(@listenerName, LEN(@instanceName) + 1) = '\' + @instanceName
    BEGIN
        SET @listenerName = LEFT(@listenerName, LEN(@listenerName) - LEN(@instanceName) - 1);
    END
END
IF @agSupport = 1 AND @version >= 13
BEGIN
SET @tsql = '
WITH AvailabilityGroup AS(
SELECT
Groups.[group_id] AS [AvailabilityGroupId],
Groups.[name] AS [Name],
Groups.[dtc_support] AS [DtcSupport],
CAST(Listeners.[listener_id] AS UNIQUEIDENTIFIER) AS [ListenerId],
Listeners.[dns_name] AS [DnsName],
Listeners.[port] AS [Port],
Replicas.[replica_id] AS [ReplicaId],
Replicas.[replica_server_name] AS [ServerName],
CASE WHEN  (States.[primary_replica]  = Replicas.[replica_server_name]) THEN CONVERT(BIT, 1) ELSE CONVERT(BIT, 0) END AS [IsPrimary],
Replicas.[availability_mode] AS [AvailabilityMode],
Replicas.[failover_mode] AS [FailoverMode],
Replicas.[primary_role_allow_connections] AS [PrimaryRoleAllowConnections],
Replicas.[secondary_role_allow_connections] AS [SecondaryRoleAllowConnections],
Replicas.[seeding_mode] AS [SeedingMode],
DB.[group_database_id] AS [DatabaseId],
DB.[name] AS [DatabaseName],
ReplicaDB.[is_local] AS [IsLocal],
ReplicaDB.[synchronization_state] AS [SynchronizationState],
ReplicaDB.[synchronization_health] AS [SynchronizationHealth],
ReplicaDB.[database_state] AS [DatabaseState],
ReplicaDB.[is_suspended] AS [IsSuspended],
ReplicaDB.[suspend_reason] AS [SuspendedReason]
FROM [master].[sys].[availability_groups] Groups
INNER JOIN [master].[sys].[availability_group_listeners] Listeners ON Groups.group_id = Listeners.group_id
INNER JOIN [master].[sys].[availability_replicas] Replicas ON Groups.group_id = Replicas.group_id
INNER JOIN [master].[sys].[dm_hadr_availability_group_states] States ON Groups.group_id = States.group_id
LEFT JOIN [master].[sys].[dm_hadr_database_replica_states] ReplicaDB ON Replicas.replica_id = ReplicaDB.replica_id
LEFT JOIN [master].[sys].[databases] DB ON ReplicaDB.database_id = DB.database_id
WHERE Listeners.dns_name = @listenerName
)
SELECT * FROM AvailabilityGroup ORDER BY [Name] ASC, [IsPrimary] DESC, [DatabaseName]'
SET @paramDef='@listenerName NVARCHAR(MAX)'
EXEC sp_executesql @tsql, @paramDef, @listenerName
END
ELSE
BEGIN
WITH AvailabilityGroup AS(
SELECT
NULL AS [AvailabilityGroupId],
NULL AS [Name],
NULL AS [DtcSupport],
NULL AS [ListenerId],
NULL AS [DnsName],
NULL AS [Port],
NULL AS [ReplicaId],
NULL AS [ServerName],
NULL AS [IsPrimary],
NULL AS [AvailabilityMode],
NULL AS [FailoverMode],
NULL AS [PrimaryRoleAllowConnections],
NULL AS [SecondaryRoleAllowConnections],
NULL AS [DatabaseId],
NULL AS [DatabaseName],
NULL AS [IsLocal],
NULL AS [SynchronizationState],
NULL AS [SynchronizationHealth],
NULL AS [DatabaseState],
NULL AS [IsSuspended],
NULL AS [SuspendedReason]
)
SELECT TOP 0 * FROM AvailabilityGroup
END";
            DynamicParameters dynamicParameters = new DynamicParameters();
            // The batch reads and may reassign @listenerName, so it must be bound as a parameter
            // with this exact name.
            dynamicParameters.Add(name: "@listenerName", value: listenerName);

            // The logged text puts a DECLARE before the batch so the statement can be rerun by
            // hand with the same listener value.
            _sqlQueries.Add(new LogMessage { date = DateTime.Now, logger = connectionString, message = $"DECLARE @listenerName VARCHAR(MAX) = '{listenerName}'\r\n\r\n{tsql}" });

            AvailabilityGroup current = null;
            using (SqlConnection connection = GetSqlConnection())
            {
                // Each row is a flattened join, one per replica and database pair. splitOn cuts it
                // into four objects: columns before ListenerId form the group, ListenerId up to
                // ReplicaId the listener, ReplicaId up to DatabaseId the replica, and the rest the
                // database. Dapper passes null for a split object whose split column is NULL, e.g.
                // a replica with no database rows from the LEFT JOINs. The returned sequence is
                // discarded; the result is built in current.
                connection.Query<AvailabilityGroup, Listener, Replica, Database, AvailabilityGroup>
                    (
                        tsql, (ag, l, r, db) =>
                        {
                            // A new group starts whenever the id changes; the ORDER BY on Name
                            // keeps one group's rows together. Rows (AG1,R1,DB1), (AG1,R1,DB2),
                            // (AG1,R2,DB1) give one group with R1 holding DB1 and DB2 and R2
                            // holding DB1.
                            if (current == null || current.AvailabilityGroupId != ag.AvailabilityGroupId)
                            {
                                current = ag;
                                current.Listeners = new List<Listener>();
                                current.Replicas = new List<Replica>();
                            }
                            if (l != null)
                            {
                                // Every row repeats the listener columns, so only the first copy
                                // of each ListenerId is kept.
                                if (!current.Listeners.Any(cl => cl.ListenerId == l.ListenerId))
                                {
                                    current.Listeners.Add(l);
                                }
                            }
                            if (r != null)
                            {
                                // A replica's first row creates its Databases list; later rows for
                                // it only append databases whose DatabaseId is not yet present.
                                var replica = current.Replicas.FirstOrDefault(cr => cr.ReplicaId == r.ReplicaId);
                                if (replica == null)
                                {
                                    r.Databases = new List<Database>();
                                    if (db != null)
                                    {
                                        r.Databases.Add(db);
                                    }
                                    current.Replicas.Add(r);
                                }
                                else
                                {
                                    if (db != null)
                                    {
                                        if (!replica.Databases.Any(rdb => rdb.DatabaseId == db.DatabaseId))
                                        {
                                            replica.Databases.Add(db);
                                        }
                                    }
                                }
                            }
                            return current;
                        },
                        param: dynamicParameters,
                        transaction: null,
                        buffered: true,
                        splitOn: "ListenerId,ReplicaId,DatabaseId",
                        commandTimeout: null,
                        commandType: CommandType.Text
                    );
            }
            // Stays null when the query returned no rows.
            return current;
        }

        /// <summary>
        /// True when getting a connection does not throw; any exception gives false.
        /// </summary>
        internal bool CanConnect()
        {
            try
            {
                using (GetSqlConnection())
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Without a filename this uses the bare database name, unlike the timestamped default of
        /// the backup method, so callers pass the name that backup returned. Single quotes are
        /// doubled for the string literals, and brackets are removed from the database name so it
        /// stays inside its [] identifier.
        /// </summary>
        internal void AvailabilityGroupBackupRestoreDatabaseOnSecondary(string databaseName, string backupDirectory, string backupFilename, List<string> move)
        {
            if (backupDirectory == null)
            {
                backupDirectory = SelectDefaultBackupDirectory();
            }
            if (backupFilename == null)
            {
                backupFilename = databaseName;
            }

            backupDirectory = backupDirectory.Replace("'", "''");
            backupFilename = backupFilename.Replace("'", "''");
            databaseName = databaseName.Replace("[", "").Replace("]", "");

            var moveOptions = "";
            if (move.Count > 0)
            {
                // The leading empty entry makes Aggregate start with a comma, so the clauses
                // follow NORECOVERY: ["MOVE 'a' TO 'x'", "MOVE 'b' TO 'y'"] gives ",\r\nMOVE 'a'
                // TO 'x',\r\nMOVE 'b' TO 'y'". The caller's list keeps the inserted empty entry.
                move.Insert(0, "");
                moveOptions = move.Aggregate((a, b) => $"{a},\r\n{b}");
            }
            // The full backup is restored first and then the log. Both use NORECOVERY, so the
            // database stays in the restoring state that joining a secondary needs.
            var tsql = $@"
RESTORE DATABASE [{databaseName}] FROM DISK = '{backupDirectory}\{backupFilename}.bak' WITH REPLACE, NORECOVERY{moveOptions};
WAITFOR DELAY '00:00:01.000'
RESTORE LOG [{databaseName}] FROM DISK = '{backupDirectory}\{backupFilename}.trn' WITH REPLACE, NORECOVERY
WAITFOR DELAY '00:00:01.000'
";

            _sqlQueries.Add(new LogMessage { date = DateTime.Now, logger = connectionString, message = tsql ?? "" });

            using (SqlConnection connection = GetSqlConnection())
            {
                connection.Execute(tsql, commandType: CommandType.Text);
            }
        }

        internal bool CheckIfDatabaseExists(string databaseName)
        {
            using (SqlConnection connection = GetSqlConnection())
            {
                var tsql = "SELECT COUNT(1) FROM sys.databases WHERE name = @databaseName";
                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add(name: "@databaseName", value: databaseName);

                _sqlQueries.Add(new LogMessage { date = DateTime.Now, logger = connectionString, message = $"DECLARE @databaseName VARCHAR(MAX) = '{databaseName}'\r\n\r\n{tsql}" });

                // COUNT always returns exactly one row, so First cannot throw on a missing
                // database.
                return connection.Query<int>(tsql, param: dynamicParameters, buffered: true, commandType: CommandType.Text).First() > 0;
            }
        }

        internal SysdacInstance SelectSysdacInstance(string databaseName)
        {
            var tsql = "SELECT type_name,instance_id, instance_name,type_version,description,type_stream FROM [msdb].[dbo].[sysdac_instances] WHERE instance_name = @databaseName";
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add(name: "@databaseName", value: databaseName);

            _sqlQueries.Add(new LogMessage { date = DateTime.Now, logger = connectionString, message = $"DECLARE @databaseName VARCHAR(MAX) = '{databaseName}'\r\n\r\n{tsql}" });

            using (SqlConnection connection = GetSqlConnection())
            {
                // Column names match the SysdacInstance properties for Dapper's mapping; null when
                // no row matches.
                return connection.Query<SysdacInstance>(tsql, param: dynamicParameters, buffered: true, commandType: CommandType.Text).FirstOrDefault();
            }
        }

        /// <summary>
        /// Updates the SysdacInstance
        /// </summary>
        internal void UpdateSysdacInstance(SysdacInstance sysdacInstance)
        {
            // Only type_version changes, and the match is on instance_name alone.
            var tsql = "UPDATE [msdb].[dbo].[sysdac_instances] SET [type_version] = @type_version WHERE instance_name = @instance_name";
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add(name: "@instance_name", value: sysdacInstance.instance_name);
            dynamicParameters.Add(name: "@type_version", value: sysdacInstance.type_version);

            _sqlQueries.Add(new LogMessage { date = DateTime.Now, logger = connectionString, message = $"DECLARE @instance_name VARCHAR(MAX) = '{sysdacInstance.instance_name}\r\n@type_version VARCHAR(MAX) = '{sysdacInstance.type_version}'\r\n\r\n{tsql}" });

            using (SqlConnection connection = GetSqlConnection())
            {
                connection.Execute(tsql, param: dynamicParameters, commandType: CommandType.Text);
            }
        }

        /// <summary>
        /// Inserts the SysdacInstance
        /// </summary>
        internal void InsertSysdacInstance(SysdacInstance sysdacInstance)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add(name: "@type_name", value: sysdacInstance.type_name);
            dynamicParameters.Add(name: "@instance_id", value: sysdacInstance.instance_id);
            dynamicParameters.Add(name: "@instance_name", value: sysdacInstance.instance_name);
            dynamicParameters.Add(name: "@type_version", value: sysdacInstance.type_version);
            dynamicParameters.Add(name: "@description", value: sysdacInstance.description);
            dynamicParameters.Add(name: "@type_stream", value: sysdacInstance.type_stream);

            using (SqlConnection connection = GetSqlConnection())
            {
                // The row goes through msdb's stored procedure rather than a direct INSERT.
                // Parameter names must match that procedure's parameters. Unlike the other writes,
                // this call is not logged.
                connection.Execute("[msdb].[dbo].[sp_sysdac_add_instance]", param: dynamicParameters, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Select server property value
        /// </summary>
        /// <param name="name">Type of server property to lookup</param>
        internal string SelectServerproperty(string name)
        {
            // The name is inlined as a literal with its single quotes doubled. An unknown property
            // yields NULL, which comes back as null.
            var tsql = $"SELECT SERVERPROPERTY('{name?.Replace("'", "''")}')";

            using (SqlConnection connection = GetSqlConnection())
            {
                return connection.Query<string>(tsql, buffered: true).FirstOrDefault();
            }
        }

        /// <summary>
        /// Select backup directory
        /// </summary>
        internal string SelectDefaultBackupDirectory()
        {
            // Reads the instance's BackupDirectory registry value through xp_instance_regread; the
            // final SELECT returns the path as the single value read below.
            var tsql = @"DECLARE @path NVARCHAR(4000)
EXEC master.dbo.xp_instance_regread 
N'HKEY_LOCAL_MACHINE', 
N'Software\Microsoft\MSSQLServer\MSSQLServer',N'BackupDirectory', 
@path OUTPUT,  
'no_output'

SELECT @path";

            _sqlQueries.Add(new LogMessage { date = DateTime.Now, logger = connectionString, message = tsql });

            using (SqlConnection connection = GetSqlConnection())
            {
                return connection.Query<string>(tsql, buffered: true).FirstOrDefault();
            }
        }

        /// <summary>
        /// Select data directory
        /// </summary>
        internal string SelectDefaultDataDirectory()
        {
            return SelectServerproperty("InstanceDefaultDataPath");
        }

        /// <summary>
        /// Select log directory
        /// </summary>
        internal string SelectDefaultLogDirectory()
        {
            return SelectServerproperty("InstanceDefaultLogPath");
        }

        /// <summary>
        /// Gets a list of database backup files
        /// </summary>
        internal List<FileListTable> SelectBackupFileList(string databaseName, string backupDirectory, string backupFilename)
        {
            // Uses the same directory and filename defaults as the restore method. The rows
            // describe the files inside the .bak, including the logical names a RESTORE MOVE
            // clause refers to.
            if (backupDirectory == null)
            {
                backupDirectory = SelectDefaultBackupDirectory();
            }
            if (backupFilename == null)
            {
                backupFilename = databaseName;
            }

            backupDirectory = backupDirectory.Replace("'", "''");
            backupFilename = backupFilename.Replace("'", "''");

            // "\\" in this non-verbatim string yields one backslash, the same path separator the
            // verbatim strings use.
            var tsql = $"RESTORE FILELISTONLY FROM DISK = N'{backupDirectory}\\{backupFilename}.bak' WITH NOUNLOAD";

            _sqlQueries.Add(new LogMessage { date = DateTime.Now, logger = connectionString, message = tsql });

            using (SqlConnection connection = GetSqlConnection())
            {
                return connection.Query<FileListTable>(tsql, buffered: true).ToList();
            }
        }

        /// <summary>
        /// Backs up a database to a disk location on the
        /// primary and returns the backup file name
        /// </summary>
        internal string AvailabilityGroupBackupDatabaseOnPrimary(string databaseName, string backupDirectory, string backupFilename)
        {
            if (backupDirectory == null)
            {
                backupDirectory = SelectDefaultBackupDirectory();
            }
            if (backupFilename == null)
            {
                // The default name adds the time of day, e.g. database Sales at 14:05:09.7 gives
                // "Sales_140509_7".
                var now = DateTime.Now.ToString("HHmmss_f");
                backupFilename = $"{databaseName}_{now}";
            }

            backupDirectory = backupDirectory.Replace("'", "''");
            backupFilename = backupFilename.Replace("'", "''");
            databaseName = databaseName.Replace("[", "").Replace("]", "");

            // A full backup to .bak and then a log backup to .trn under the same base name, the
            // pair the restore method reads back.
            var tsql = $@"
BACKUP DATABASE [{databaseName}] TO DISK = '{backupDirectory}\{backupFilename}.bak'
WAITFOR DELAY '00:00:01.000'
BACKUP LOG [{databaseName}] TO DISK = '{backupDirectory}\{backupFilename}.trn'
WAITFOR DELAY '00:00:01.000'
";

            _sqlQueries.Add(new LogMessage { date = DateTime.Now, logger = connectionString, message = tsql });

            using (SqlConnection connection = GetSqlConnection())
            {
                connection.Execute(tsql, commandType: CommandType.Text);
            }

            // The returned name has already had its single quotes doubled.
            return backupFilename;
        }

        /// <summary>
        /// Run against the primary: registers the database with the named availability group.
        /// </summary>
        internal void AlterAvailabilityGroupAddDatabaseOnPrimary(string availabilityGroupName, string databaseName)
        {
            // Brackets are removed so each name stays inside its [] identifier.
            availabilityGroupName = availabilityGroupName.Replace("[", "").Replace("]", "");
            databaseName = databaseName.Replace("[", "").Replace("]", "");

            var tsql = $@"USE [master]
ALTER AVAILABILITY GROUP [{availabilityGroupName}] ADD DATABASE [{databaseName}]";

            _sqlQueries.Add(new LogMessage { date = DateTime.Now, logger = connectionString, message = tsql });

            using (SqlConnection connection = GetSqlConnection())
            {
                connection.Execute(tsql, commandType: CommandType.Text);
            }
        }

        /// <summary>
        /// Run against a secondary: joins the locally restored database to the group.
        /// </summary>
        internal void AlterAvailabilityGroupAddDatabaseOnSecondary(string availabilityGroupName, string databaseName)
        {
            availabilityGroupName = availabilityGroupName.Replace("[", "").Replace("]", "");
            databaseName = databaseName.Replace("[", "").Replace("]", "");

            var tsql = $@"USE [master]
ALTER DATABASE [{databaseName}] SET HADR AVAILABILITY GROUP = [{availabilityGroupName}]";

            _sqlQueries.Add(new LogMessage { date = DateTime.Now, logger = connectionString, message = tsql });

            using (SqlConnection connection = GetSqlConnection())
            {
                connection.Execute(tsql, commandType: CommandType.Text);
            }
        }

        /// <summary>
        /// Run against the primary: takes the database out of the named availability group.
        /// </summary>
        internal void AlterAvailabilityGroupRemoveDatabaseOnPrimary(string availabilityGroupName, string databaseName)
        {
            availabilityGroupName = availabilityGroupName.Replace("[", "").Replace("]", "");
            databaseName = databaseName.Replace("[", "").Replace("]", "");

            var tsql = $@"USE [master]
ALTER AVAILABILITY GROUP [{availabilityGroupName}] REMOVE DATABASE [{databaseName}]";

            _sqlQueries.Add(new LogMessage { date = DateTime.Now, logger = connectionString, message = tsql });

            using (SqlConnection connection = GetSqlConnection())
            {
                connection.Execute(tsql, commandType: CommandType.Text);
            }
        }

        /// <summary>
        /// Run against a secondary: detaches the local copy from its availability group.
        /// </summary>
        internal void AlterAvailabilityGroupRemoveDatabaseOnSecondary(string databaseName)
        {
            databaseName = databaseName.Replace("[", "").Replace("]", "");

            var tsql = $@"USE [master]
ALTER DATABASE [{databaseName}] SET HADR OFF";

            _sqlQueries.Add(new LogMessage { date = DateTime.Now, logger = connectionString, message = tsql });

            using (SqlConnection connection = GetSqlConnection())
            {
                connection.Execute(tsql, commandType: CommandType.Text);
            }
        }
    }
}
