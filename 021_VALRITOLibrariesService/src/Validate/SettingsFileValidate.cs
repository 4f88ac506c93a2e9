/*
 * Validates application configuration before use and throws ConfigurationErrorsException naming
 * the key or entry when something is wrong. An appSettings value must name an existing file. A
 * named connection string must be present, non-blank and parseable as key=value pairs before it is
 * returned. Parsing goes through DbConnectionStringBuilder, so only the generic syntax is checked,
 * not provider keywords or whether a server can be reached.
 */
using System.Configuration;
using System.IO;

namespace VALRITO.Libraries.Service.Validate
{
    public static class SettingsFileValidate
    {
        /// <summary>
        /// The appSettings value is taken as a file path, and File.Exists resolves a relative path
        /// against the process working directory.
        /// </summary>
        public static void VerifyIfSettingsFileExists(string appSettingsKeyName)
        {
            if (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[appSettingsKeyName]))
            {
                throw new ConfigurationErrorsException("AppSettings Key '" + appSettingsKeyName + "' is missing");
            }

            if (!File.Exists(ConfigurationManager.AppSettings[appSettingsKeyName].ToString()))
            {
                throw new ConfigurationErrorsException("File '" + ConfigurationManager.AppSettings[appSettingsKeyName] + "' for AppSettings with Key '" + appSettingsKeyName + "' is missing");
            }
        }

        public static string GetAndVerifyConnectionString(string name)
        {
            var connectionStringSettings = ConfigurationManager.ConnectionStrings[name];
            if (connectionStringSettings == null || string.IsNullOrWhiteSpace(connectionStringSettings.ConnectionString))
            {
                throw new ConfigurationErrorsException("ConnectionString with Name '" + name + "' is missing or is empty");
            }

            if (!IsConnectionStringValid(connectionStringSettings, out string error))
            {
                throw new ConfigurationErrorsException("ConnectionString with Name '" + name + "' contains error(s) '" + error + "'");
            }

            return connectionStringSettings.ConnectionString;
        }

        /// <summary>
        /// Reports a parse failure as false plus the parser's message instead of throwing; a null
        /// settings object also lands in the catch and returns false.
        /// </summary>
        public static bool IsConnectionStringValid(ConnectionStringSettings connectionStringSettings, out string error)
        {
            try
            {
                var connectionStringBuilder = new System.Data.Common.DbConnectionStringBuilder
                {
                    ConnectionString = connectionStringSettings.ConnectionString
                };
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                return false;
            }
            error = null;
            return true;

        }
    }
}
