/*
 * Static helpers for SQL Server administration, each opening its own short-lived SqlConnection or
 * process. They build integrated-security connection strings, test connectivity, and read a
 * server's name, version, database size and linked servers. They also drop a database, find
 * SqlPackage.exe and publish a .dacpac with it, and read DACPAC versions from a package file or
 * from msdb. Information combines several of these: it gets an availability group from
 * MicrosoftSqlServerManager, then collects the deployed version (per replica when a group exists)
 * and a property map of host, instance, size and replica hosts. Every static method takes its
 * connection details as arguments, so calls share no state.
 */
using Microsoft.Data.SqlClient;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Common.Sql;
using VALRITO.Libraries.Models.Generic.Artifacts;
using VALRITO.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;
using VALRITO.Models.Generic.Base.Windows;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace VALRITO.Libraries.Utils
{
    public class IMDatabase
    {
        #region Constants

        /// <summary>
        /// Query for getting the database size.
        /// </summary>
        private const string SQLPROCGETDATABASESIZE =
@"SELECT 
          database_name = DB_NAME(database_id)
        , log_size_mb = CAST(SUM(CASE WHEN type_desc = 'LOG' THEN size END) * 8 / 1024 AS INT)
        , row_size_mb = CAST(SUM(CASE WHEN type_desc = 'ROWS' THEN size END) * 8 / 1024 AS INT)
        , total_size_mb = CAST(SUM(size) * 8 / 1024 AS INT)
    FROM [master].[sys].[master_files] WITH(NOWAIT)
    WHERE DB_NAME(database_id) = @database
    GROUP BY database_id";

        #endregion

        #region Fields

        #region Constants

        private const string INSTANCE_SPLIT = "\\";

        #endregion

        #endregion

        #region Properties
        /// <summary>
        /// The ConnectionString to the Database.
        /// </summary>
        private String ConnectionString
        {
            get;
            set;
        }
        #endregion
        /// <summary>
        /// Constructor for the IMDatabase Class / class.
        /// </summary>
        /// <param name="paramConnectionString">The connection string.</param>
        public IMDatabase(String paramConnectionString)
        {
            // The static methods below do not read this value; they take their connection details
            // as parameters.
            this.ConnectionString = paramConnectionString;
        }

        #region Methods

        /// <summary>
        /// Checks if the database exists
        /// </summary>
        /// <param name="database">The Database.</param>
        /// <returns></returns>
        public static bool DatabaseExists(string database, string server)
        {
            // Success means a connection with Initial Catalog set to the database could be opened
            // and closed. Any failure (unknown database, login refused, server unreachable) is
            // traced and returned as false, so false does not tell these cases apart.
            try
            {
                // CreateConnectionString uses Windows integrated security, so the result also
                // depends on the account running this code.
                using (var conn = new SqlConnection(CreateConnectionString(database, server)))
                {
                    conn.Open();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Create connection string.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <param name="server">The server.</param>
        /// <param name="trustServerCertificate">Trust Server Certificate</param>
        /// <returns></returns>
        public static string CreateConnectionString(string database, string server, bool trustServerCertificate = true)
        {
            // For database "Sales" and server "SQL01" this yields "Initial Catalog=Sales;Data
            // Source=SQL01;Integrated Security=SSPI;TrustServerCertificate=True". A null or empty
            // database omits Initial Catalog, so the login's default database is used; the bool is
            // formatted as "True" or "False".
            StringBuilder strConnection = new StringBuilder();
            if (!string.IsNullOrEmpty(database))
            {
                strConnection.Append("Initial Catalog=" + database + ";");
            }

            strConnection.Append("Data Source=" + server);
            strConnection.Append(@";Integrated Security=SSPI");
            strConnection.Append(string.Format(";TrustServerCertificate={0}", trustServerCertificate));

            return strConnection.ToString();
        }

        /// <summary>
        /// Find the SQL Package Path
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static string FindSqlPackage(string machine, int version = 200)
        {
            // probedVersion steps down by 10 from this start, so the default of 200 probes the folders
            // named 200, 190, 180 and so on down to 10.
            int probedVersion = version;
            bool bExists = false;
            var releasePath = string.Empty;

            try
            {
                // A name meaning this computer (one of the three literal local names, or any name
                // starting with this machine's name, such as "SQL01\INST" on SQL01) first tries
                // the Data-Tier Application Framework install key.
                if (Strings.Compare(machine, "localhost", true) ||
                    machine.ToLower().StartsWith(Environment.MachineName.ToLower()) ||
                    Strings.Compare(machine, ".") ||
                    Strings.Compare(machine, "127.0.0.1", true))
                {
                    RegistryKey dacKey =
                        RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                            .OpenSubKey(
                                @"SOFTWARE\Microsoft\Microsoft SQL Server\Data-Tier Application Framework\InstallLocation");
                    if (dacKey != null)
                    {
                        // The key's default (unnamed) value is taken as the folder, and the path
                        // is returned at once, skipping the version probes below.
                        releasePath = string.Format("{0}", dacKey.GetValue(string.Empty));
                        return Path.Combine(releasePath, "SqlPackage.exe");
                    }
                }

                // If this 32-bit SQL Server branch is absent, sqlServerKey is null and the first
                // OpenSubKey call throws; the catch below then hands over to the folder scan.
                RegistryKey sqlServerKey =
                    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                        .OpenSubKey(@"Software\Wow6432Node\Microsoft\Microsoft SQL Server");
                while (!bExists && probedVersion > 0)
                {
                    // Each probed subkey, such as "150", may carry an installDir value;
                    // SqlPackage.exe is expected under its DAC\bin folder.
                    RegistryKey versionKey = sqlServerKey.OpenSubKey(probedVersion.ToString());
                    if (versionKey != null)
                    {
                        string installDir = (string) versionKey.GetValue("installDir");
                        if (installDir != null)
                        {
                            string sqlPackagePath = Path.Combine(installDir, "DAC", "bin", "SqlPackage.exe");
                            if (File.Exists(sqlPackagePath))
                            {
                                releasePath = sqlPackagePath;
                                bExists = true;
                                break;
                            }
                        }
                    }

                    probedVersion -= 10;
                }
            }
            catch (Exception ex)
            {
                // Registry failures are only traced; bExists stays false, so the folder scan below
                // still runs.
                Trace.WriteLine("Failed to get SQL package path from the Registry. Exception: " +
                               ex.ToString());
            }
            if (!bExists)
            {
                string[] sqlServerFolders;
                // Only the three literal local names use local drive paths here; any other name,
                // including this computer's own name, is reached through the C$ and D$
                // administrative shares.
                if (string.Compare(machine, ".", true) == 0 || string.Compare(machine, "localhost", true) == 0 || string.Compare(machine, "127.0.0.1", true) == 0)
                {
                    sqlServerFolders = new string[]
                    {
                        @"C:\Program Files\Microsoft SQL Server",
                        @"D:\Program Files\Microsoft SQL Server",
                        @"C:\Program Files (x86)\Microsoft SQL Server",
                        @"D:\Program Files (x86)\Microsoft SQL Server"
                    };
                }
                else
                {
                    sqlServerFolders = new string[]
                    {
                        @"\\" + machine + @"\C$\Program Files\Microsoft SQL Server",
                        @"\\" + machine + @"\D$\Program Files\Microsoft SQL Server",
                        @"\\" + machine + @"\C$\Program Files (x86)\Microsoft SQL Server",
                        @"\\" + machine + @"\D$\Program Files (x86)\Microsoft SQL Server"
                    };
                }

                // The folder scan starts again from the requested version, because the registry
                // loop has already counted probedVersion down.
                probedVersion = version;
                while (!bExists && probedVersion > 0)
                {
                    // All four roots are tried for one version before stepping down, so version
                    // 160 on D: is chosen over version 150 on C:.
                    foreach (string path in sqlServerFolders)
                    {
                        var check = Path.Combine(path, probedVersion.ToString(), "DAC", "bin", "SqlPackage.exe");
                        Trace.WriteLine(string.Format("Checking for SQL Package: {0}", check));
                        if (File.Exists(check))
                        {
                            releasePath = check;
                            bExists = true;
                            break;
                        }
                    }
                    probedVersion -= 10;
                    // The break in the foreach only leaves the folder loop; this check ends the
                    // version loop as soon as a file was found.
                    if (bExists)
                    {
                        break;
                    }
                }
            }
            // An empty string means no SqlPackage.exe was found by either search; callers must
            // check for it.
            return releasePath;
        }

        /// <summary>
        /// Gets the SQL Server version.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>value containing the SQL version</returns>
        public static String GetSqlServerVersion(String connectionString)
        {
            // Returns the ProductVersion text, for example "15.0.2000.5". Unlike
            // CheckDbConnection, connection and query errors are not caught and reach the caller.
            string version = string.Empty;

            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (var test = new SqlCommand("SELECT SERVERPROPERTY('ProductVersion') AS ProductVersion", conn))
                {
                    version = test.ExecuteScalar().ToString();
                }
                conn.Close();
            }

            return version;
        }
        
        /// <summary>
        /// Checks if the database connection is active.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="server">The server name</param>
        /// <returns><c>true</c> if [is connection live] [the specified db name]; otherwise, <c>false</c>.</returns>
        public static bool CheckDbConnection(string db, string server)
        {
            // Same probe as DatabaseExists: true only if a connection to db on server opens; every
            // failure is traced and reported as false.
            try
            {
                using (var conn = new SqlConnection(CreateConnectionString(db, server)))
                {
                    conn.Open();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the size of the database.
        /// </summary>
        /// <returns>Stringvalue containing the total databasesize incl log size and size of the datafiles.</returns>
        private static String GetSize(string connectionString, string database)
        {
            // -1 is the starting value before the row is read. The query sums sys.master_files
            // sizes, which count 8 KB pages, so 12800 pages become 12800 * 8 / 1024 = 100 MB.
            // Errors are returned as text, never thrown, with the password removed from the echoed
            // connection string.
            int iSize = -1;
            try
            {
                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();

                    var command = new SqlCommand(SQLPROCGETDATABASESIZE, conn);
                    // A null database is sent as an empty name, which matches no row and yields
                    // the "No Database found" text.
                    command.Parameters.AddWithValue("@database", database ?? string.Empty);
                    SqlDataReader dataReader = command.ExecuteReader();

                    if (dataReader.Read())
                    {
                        // Column 3 is total_size_mb, the sum over data and log files.
                        iSize = int.Parse(dataReader[3].ToString());
                    }
                    else
                    {
                        return "Size: No Database found. Database: '" + database + @"', ConnectionString: '" +
                               RemovePassword(connectionString) + @"'";
                    }
                }
            }
            catch (Exception ex)
            {
                return "Size: " + ex.Message + ". Database: '" + database + @"', ConnectionString: '" +
                       RemovePassword(connectionString) + @"'";
            }

            return string.Format("{0} MB", iSize);
        }

        public static Version GetVersionOfDacPac(string dacPacPath)
        {
            // The path is checked first so a missing package gives a FileNotFoundException naming
            // the path, not a ZIP error.
            if (!File.Exists(dacPacPath))
            {
                throw new FileNotFoundException("There is a problem to locate the DacPac file in the folder: '" + dacPacPath + "'");
            }

            using (ZipArchive zip = ZipFile.OpenRead(dacPacPath))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    if (entry.FullName == "DacMetadata.xml")
                    {
                        using (Stream stream = entry.Open())
                        using (var sr = new StreamReader(stream))
                        {
                            var reader = new XmlTextReader(sr);
                            // DTDs are ignored and the resolver is cleared so reading the metadata
                            // never fetches external resources.
                            reader.DtdProcessing = DtdProcessing.Ignore;
                            reader.XmlResolver = null;
                            return Version.Parse(XDocument.Load(reader).Root.Elements().Where(e => e.Name.LocalName == "Version").First().Value);
                        }
                    }
                }
            }
            return null;
        }

        public static Version GetVersionOfDeployedDacPac(string connectionString, string server, string database)
        {
            // msdb.dbo.sysdac_instances lists data-tier applications registered on the server,
            // which DeployWithSqlPackage requests through RegisterDataTierApplication=True.
            string sqlquery = "SELECT [type_version] FROM [msdb].[dbo].[sysdac_instances] WHERE [database_name]=@database";

            Version returnValue = new Version(0, 0, 0, 0);
            try
            {
                using (SqlConnection srcConnection = new SqlConnection(connectionString))
                {
                    srcConnection.Open();

                    using (SqlCommand cmd = new SqlCommand(sqlquery, srcConnection))
                    {
                        cmd.Parameters.AddWithValue("@database", database ?? string.Empty);
                        using (SqlDataReader myReader = cmd.ExecuteReader())
                        {
                            while (myReader.Read())
                            {
                                returnValue = Version.Parse(myReader.GetString(0));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a version string Version.Parse rejects, is wrapped with
                // a message pointing at msdb read rights; server appears only in this message.
                throw new Exception(@"Get DACPAC version of database " + database + @" on server " + server + @" Check that the user have db_datareader on MSDB", ex);
            }
            return returnValue;
        }

        public static List<String> GetLinkedServers(string server)
        {
            List<String> returnValue = new List<string>();

            // Runs in master with integrated security; errors are not caught. Names are lowercased
            // so callers can compare them case-insensitively.
            using (SqlConnection srcConnection = new SqlConnection(CreateConnectionString("master", server)))
            {
                srcConnection.Open();

                using (SqlCommand cmd = new SqlCommand("exec SP_LINKEDSERVERS", srcConnection))
                {
                    using (SqlDataReader myReader = cmd.ExecuteReader())
                    {
                        while (myReader.Read())
                        {
                            returnValue.Add(myReader.GetValue(0).ToString().ToLower());
                        }
                    }
                }
            }
            return returnValue;
        }

        public static string GetServerName(string connectionString)
        {
            string returnValue = string.Empty;

            using (SqlConnection srcConnection = new SqlConnection(connectionString))
            {
                srcConnection.Open();

                // @@SERVERNAME is "HOST" for a default instance or "HOST\INSTANCE" for a named
                // one; only the first row is read, and an empty string is returned if none comes
                // back.
                using (SqlCommand cmd = new SqlCommand("SELECT @@SERVERNAME AS 'Server Name'", srcConnection))
                {
                    using (SqlDataReader myReader = cmd.ExecuteReader())
                    {
                        while (myReader.Read())
                        {
                            returnValue = myReader.GetValue(0).ToString();
                            break;
                        }
                    }
                }
            }
            return returnValue;
        }

        public static string Delete(string databaseName, string server, bool trustServerCertificate = true)
        {
            // Connects to master, which is not the database being dropped, using the caller's
            // Windows account.
            using (SqlConnection srcConnection = new SqlConnection(string.Format("Server={0};Database=master;Trusted_Connection=True;TrustServerCertificate={1}", server, trustServerCertificate)))
            {
                srcConnection.Open();

                // Backup and restore history for the database is removed from msdb first; the name
                // is passed as a parameter, so a null becomes an empty name.
                using (SqlCommand cmd = new SqlCommand("EXEC msdb.dbo.sp_delete_database_backuphistory @database_name = @databaseName", srcConnection))
                {
                    cmd.Parameters.AddWithValue("@databaseName", databaseName ?? string.Empty);
                    cmd.ExecuteNonQuery();
                }
                // SINGLE_USER WITH ROLLBACK IMMEDIATE rolls back and disconnects other sessions,
                // because DROP DATABASE fails while the database is in use. EscapeIdentifier turns
                // a name such as a]b into [a]]b].
                using (SqlCommand cmd = new SqlCommand("ALTER DATABASE [" + EscapeIdentifier(databaseName) + "] SET SINGLE_USER WITH ROLLBACK IMMEDIATE", srcConnection))
                {
                    cmd.ExecuteNonQuery();
                }

                using (SqlCommand cmd = new SqlCommand("DROP DATABASE [" + EscapeIdentifier(databaseName) + "]", srcConnection))
                {
                    cmd.ExecuteNonQuery();
                }
                srcConnection.Close();
            }

            // Returns null on success; failures surface as SqlException.
            return null;
        }

        public static string DeployWithSqlPackage(string pathToSqlPackage, string targetDatabaseName,
            string targetServerName, string pathToDacPac, string extraProperties = "", DomainUser domainUser= null, SecureString password =null)
        {
            // Values are wrapped in double quotes after EscapeArgument removes any quotes they
            // contain. RegisterDataTierApplication=True records the version in msdb for
            // GetVersionOfDeployedDacPac; the two Block properties set to False let the publish go
            // ahead despite possible data loss or schema drift. extraProperties is appended
            // unchanged, so it must hold complete SqlPackage switches.
            string arguments = "/Action:Publish /TargetDatabaseName:\"" + EscapeArgument(targetDatabaseName) +
                               "\" /TargetServerName:\"" + EscapeArgument(targetServerName) +
                               "\"  /SourceFile:\"" + EscapeArgument(pathToDacPac) +
                               "\" /Properties:RegisterDataTierApplication=True" +
                               " /Properties:BlockOnPossibleDataLoss=False" +
                               " /Properties:BlockWhenDriftDetected=False " +
                               extraProperties;

            Trace.WriteLine("\"" + pathToSqlPackage + "\"" + " " + arguments);
            // The returned text is a log: the command line, then every standard output line, then
            // all of standard error. The exit code is not inspected, so callers must read this
            // text to judge success.
            string fullOutput = "\"" + pathToSqlPackage + "\" " + arguments + Environment.NewLine;
            using (Process process = new Process())
            {
                process.StartInfo.FileName = pathToSqlPackage;
                process.StartInfo.Arguments = arguments;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardError = true;

                if (Environment.OSVersion.Version.Major >= 6)
                {
                    // Windows Vista or higher
                    process.StartInfo.Verb = "runas";
                }

                // Another account is used only when both user and password are given; an empty or
                // whitespace domain becomes ".", the local machine's account database.
                if (domainUser != null && password != null)
                {
                    if (string.IsNullOrWhiteSpace(domainUser.GetDomain()))
                    {
                        process.StartInfo.Domain = ".";
                    }
                    else
                    {
                        process.StartInfo.Domain = domainUser.GetDomain();
                    }
                    process.StartInfo.UserName = domainUser.GetUser();
                    process.StartInfo.Password = password;
                }

                process.EnableRaisingEvents = true;

                process.Start();

                // Standard error is read in the background while standard output is read, so
                // neither pipe can fill up and block the tool.
                var errorOutput = process.StandardError.ReadToEndAsync();
                while (!process.StandardOutput.EndOfStream)
                {
                    fullOutput += process.StandardOutput.ReadLine() + Environment.NewLine;
                }

                // Final to get the error messages
                fullOutput += errorOutput.Result;

                // Both pipes have been read to their end by here, so waiting for exit cannot stall
                // on a full buffer.
                process.WaitForExit();
            }

            return fullOutput;
        }

        #endregion
        /// <summary>
        /// A null availability group means a standalone server. Per-replica version failures are
        /// collected into Errors, while the standalone version lookup and GetServerName throw
        /// straight out of this method.
        /// </summary>
        public static Information Information(string connectionString, string server, string database)
        {
            var errors = new Dictionary<string, string>();

            var sqlManager = new MicrosoftSqlServerManager(connectionString);
            AvailabilityGroup alwaysOnHighAvailabilityGroup = sqlManager.GetAvailabilityGroup();

            #region Version

            string version = GetInformationVersion(connectionString, server, database, ref errors, alwaysOnHighAvailabilityGroup);

            #endregion Version

            #region Properties

            Dictionary<string, string> properties = GetInformationProperties(connectionString, server, database, alwaysOnHighAvailabilityGroup);

            #endregion Properties

            return new Information() { Type = ArtifactType.Database, Errors = errors, Properties = properties, Version = version };
        }

        private static Dictionary<string, string> GetInformationProperties(string connectionString, string server, string database, AvailabilityGroup alwaysOnHighAvailabilityGroup)
        {
            var properties = new Dictionary<string, string>();
            string serverName = GetServerName(connectionString);
            properties.Add("@@ServerName", serverName);
            properties.Add("MachineName", GetHost(serverName));
            properties.Add("SqlInstance", GetInstance(serverName));
            properties.Add("Size", GetSize(connectionString, database));

            if (alwaysOnHighAvailabilityGroup != null)
            {
                properties.Add("Primary Replica", GetHost(alwaysOnHighAvailabilityGroup.GetPrimaryReplica().ServerName));
                var replicas = alwaysOnHighAvailabilityGroup.GetSecondaryReplicas();
                for (var i = 1; i <= replicas.Count; i++)
                {
                    if (replicas.Count > 1)
                    {
                        properties.Add(string.Format("Secondary Replica #{0}", i), GetHost(replicas[i - 1].ServerName));
                    }
                    else
                    {
                        properties.Add("Secondary Replica", GetHost(replicas[i - 1].ServerName));
                    }
                }
                properties.Add("Always On High Availability", "true");
            }
            return properties;
        }

        private static string GetInformationVersion(string connectionString, string server, string database, ref Dictionary<string, string> errors, AvailabilityGroup alwaysOnHighAvailabilityGroup)
        {
            Version version = null;
            if (alwaysOnHighAvailabilityGroup != null && alwaysOnHighAvailabilityGroup.Replicas != null)
            {
                string previousServerName = null;
                foreach (var replica in alwaysOnHighAvailabilityGroup.Replicas)
                {
                    try
                    {
                        Version nextVersion = IMDatabase.GetVersionOfDeployedDacPac(IMDatabase.CreateConnectionString("msdb", replica.ServerName), replica.ServerName, database);
                        if (version == null)
                        {
                            version = nextVersion;
                        }
                        else if (version != nextVersion)
                        {
                            if (!errors.ContainsKey("DACPAC Mismatch"))
                            {
                                errors.Add("DACPAC Mismatch", string.Format("Found version {0} on replica {1} and version {2} on replica {3}", version, previousServerName, nextVersion, replica));
                            }
                            else
                            {
                                errors["DACPAC Mismatch"] = string.Format("{0} and version {1} on replica {2}", errors["DACPAC Mismatch"], nextVersion, replica);
                            }
                        }
                        previousServerName = replica.ServerName;
                    }
                    catch (Exception e)
                    {
                        if (!errors.ContainsKey("DACPAC Mismatch"))
                        {
                            errors.Add("DACPAC Mismatch", string.Format("Found version {0} on replica {1} and version {2} on replica {3}", version, previousServerName, "0.0.0.0", replica));
                        }
                        errors["DACPAC Mismatch"] = string.Format("{0} , Failed to get version from replica {1}. Error: {2}", errors["DACPAC Mismatch"], replica, e.Message);
                    }
                }
            }
            else
            {
                version = (IMDatabase.GetVersionOfDeployedDacPac(connectionString, server, database));
            }
            return (version != null ? version.ToString() : "0.0.0.0");
        }

        /// <summary>
        /// Returns the text before the first backslash, or the whole value when there is none.
        /// </summary>
        private static string GetHost(string value)
        {
            string host;
            if (value.IndexOf(IMDatabase.INSTANCE_SPLIT) != -1)
            {
                host = value.Split(IMDatabase.INSTANCE_SPLIT[0])[0];
            }
            else
            {
                host = value;
            }
            return host;
        }

        /// <summary>
        /// Returns the text between the first and second backslash ("SQL01\INST" gives "INST"), or
        /// an empty string for a default instance.
        /// </summary>
        private static string GetInstance(string value)
        {
            string instance = string.Empty;
            if (value.IndexOf(IMDatabase.INSTANCE_SPLIT) != -1)
            {
                instance = value.Split(IMDatabase.INSTANCE_SPLIT[0])[1];
            }
            return instance; ;
        }

        /// <summary>
        /// Doubles each closing bracket so the value stays inside a bracket-quoted identifier; null
        /// becomes an empty name.
        /// </summary>
        private static string EscapeIdentifier(string value)
        {
            return (value ?? string.Empty).Replace("]", "]]");
        }

        /// <summary>
        /// Used only when building error messages. A string SqlConnectionStringBuilder cannot parse
        /// yields an empty string, so none of it is echoed.
        /// </summary>
        private static string RemovePassword(string connectionString)
        {
            try
            {
                var builder = new SqlConnectionStringBuilder(connectionString);
                builder.Remove("Password");
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Strips double quotes so the value cannot close the quoted command-line argument it is
        /// placed in: a"b becomes ab.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            return (value ?? string.Empty).Replace("\"", string.Empty);
        }
    }
}
