using Microsoft.SqlServer.Dac;
using System;
using System.Collections.Generic;

namespace Gallerel.Service.LoggingService.DeployDatabase.Gallerel.Service.UpdateService.DeployDatabase;

/// <summary>
/// Publishes a dacpac and returns every progress message plus a final success or error line as one
/// newline-separated string; it never throws to the caller.
/// </summary>
public static class Deployer
{
    /// https://devops.stackexchange.com/questions/13075/how-to-configure-dacdeployoptions-block-on-possible-data-loss-false-in-code-whe
    /// <param name="connectionString">Specifies the database connection string to be used for the connection; if specified, serverName, databaseName, userName, and password are ignored.</param>
    /// <param name="targetDatabaseName">Specifies the name of the database to be updated.</param>
    /// <param name="pathToDacPac">Specifies the data-tier application package file (.dacpac) that the target database will be updated to match.</param>
    /// <param name="configureOptions">https://learn.microsoft.com/en-us/sql/tools/sqlpackage/sqlpackage-publish</param>
    public static string DeployWithSqlPackage(string connectionString, string targetDatabaseName, string pathToDacPac, Func<DacDeployOptions> configureOptions)
    {
         var output = new List<string>();

        DacDeployOptions options = new DacDeployOptions();
        // A null delegate, or one that returns null, falls back to default deploy options.
        options = configureOptions?.Invoke() ?? options;

        try
        {
            using (var dacpac = DacPackage.Load(pathToDacPac, DacSchemaModelStorageType.Memory))
            {
                var dacService = new DacServices(connectionString);

                // The handler must be attached before Deploy, or messages raised during the
                // publish are lost; empty messages are dropped.
                dacService.Message += (sender, dacMsgEvent) =>
                {
                    // Output to the consuming I/O 
                    if (!string.IsNullOrEmpty(dacMsgEvent.Message.Message))
                    {
                        output.Add(dacMsgEvent.Message.Message);
                    }
                };
                // Progress steps are written as sqlpackage prints them, e.g. "Updating database (Complete)",
                // which the caller looks for to judge the deployment.
                dacService.ProgressChanged += (sender, e) =>
                    output.Add($"{e.Message} ({(e.Status == DacOperationStatus.Running ? "Start" : e.Status == DacOperationStatus.Completed ? "Complete" : e.Status.ToString())})");

                // true means upgrade an existing database rather than fail if it already exists,
                // as the DacServices upgradeExisting flag.
                dacService.Deploy(dacpac, targetDatabaseName, true, options);
            }

            output.Add("Successfully published database.");
        }
        catch (Exception ex)
        {
            // The full exception, stack trace included, is returned as text instead of being
            // rethrown, so callers must inspect the output.
            output.Add($"Error : {ex}");
           
        }

        var sb = new System.Text.StringBuilder();
        foreach (var item in output)
        {
            sb.AppendLine(item);
        }

        return sb.ToString();
    }
}
