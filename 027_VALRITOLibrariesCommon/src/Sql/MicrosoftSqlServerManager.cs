using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.SqlClient;
using VALRITO.Libraries.Common.Sql.DAL;
using VALRITO.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;

namespace VALRITO.Libraries.Common.Sql
{
    /// <summary>
    /// Availability group work on the SQL Server of a connection string. Work on a replica runs on
    /// that replica's server, in master, with the same credentials.
    /// </summary>
    public class MicrosoftSqlServerManager
    {
        private readonly string _connectionString;

        public MicrosoftSqlServerManager(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// The availability group whose listener is the server of the connection string (a ",port"
        /// is left out), or null when that server is no listener.
        /// </summary>
        public AvailabilityGroup GetAvailabilityGroup()
        {
            var server = new SqlConnectionStringBuilder(_connectionString).DataSource.Split(',')[0];
            return new MicrosoftSqlServers(_connectionString).SelectAvailabilityGroup(server);
        }

        /// <summary>
        /// Backs the database and its log up on the primary replica and returns the backup file
        /// name (without extension).
        /// </summary>
        public string AvailabilityGroupBackupDatabaseOnPrimary(AvailabilityGroup availabilityGroup, string databaseName, string backupDirectory)
        {
            return OnReplica(availabilityGroup.GetPrimaryReplica()).AvailabilityGroupBackupDatabaseOnPrimary(databaseName, backupDirectory, null);
        }

        public void AvailabilityGroupAddDatabaseOnPrimary(AvailabilityGroup availabilityGroup, string databaseName)
        {
            OnReplica(availabilityGroup.GetPrimaryReplica()).AlterAvailabilityGroupAddDatabaseOnPrimary(availabilityGroup.Name, databaseName);
        }

        /// <summary>
        /// Restores the backup on every secondary replica (NORECOVERY), moving each file to that
        /// server's default data or log directory.
        /// </summary>
        public void AvailabilityGroupBackupRestoreDatabaseOnSecondary(AvailabilityGroup availabilityGroup, string databaseName, string backupDirectory, string backupFilename)
        {
            foreach (var replica in availabilityGroup.GetSecondaryReplicas())
            {
                var secondary = OnReplica(replica);
                var dataDirectory = secondary.SelectDefaultDataDirectory();
                var logDirectory = secondary.SelectDefaultLogDirectory();
                var move = secondary.SelectBackupFileList(databaseName, backupDirectory, backupFilename)
                    .Select(f => $"MOVE N'{f.LogicalName.Replace("'", "''")}' TO N'{(f.Type == "L" ? logDirectory : dataDirectory).TrimEnd('\\')}\\{Path.GetFileName(f.PhysicalName.Replace('\\', '/')).Replace("'", "''")}'")
                    .ToList();
                secondary.AvailabilityGroupBackupRestoreDatabaseOnSecondary(databaseName, backupDirectory, backupFilename, move);
            }
        }

        public void AvailabilityGroupAddDatabaseOnSecondary(AvailabilityGroup availabilityGroup, string databaseName)
        {
            foreach (var replica in availabilityGroup.GetSecondaryReplicas())
            {
                OnReplica(replica).AlterAvailabilityGroupAddDatabaseOnSecondary(availabilityGroup.Name, databaseName);
            }
        }

        /// <summary>
        /// Copies the data-tier application registration of the database from the primary to every
        /// secondary (msdb is not part of the group). Nothing happens when the primary has none.
        /// </summary>
        public void RegisterDacpacOnAllReplicas(AvailabilityGroup availabilityGroup, string databaseName)
        {
            var registration = OnReplica(availabilityGroup.GetPrimaryReplica()).SelectSysdacInstance(databaseName);
            if (registration == null)
            {
                return;
            }

            foreach (var replica in availabilityGroup.GetSecondaryReplicas())
            {
                var secondary = OnReplica(replica);
                if (secondary.SelectSysdacInstance(databaseName) == null)
                {
                    secondary.InsertSysdacInstance(registration);
                }
                else
                {
                    secondary.UpdateSysdacInstance(registration);
                }
            }
        }

        private MicrosoftSqlServers OnReplica(Replica replica)
        {
            var builder = new SqlConnectionStringBuilder(_connectionString) { DataSource = replica.ServerName, InitialCatalog = "master" };
            return new MicrosoftSqlServers(builder.ConnectionString);
        }
    }
}
