/*
 * Fills in TLS options on a SQL Server connection string, but only for options the string does not
 * already set.
 */
using System;
using Microsoft.Data.SqlClient;

#nullable enable

namespace Gallerel.Service.LoggingService.Helpers
{
    public static class DatabaseHelper
    {
        /// <summary>
        /// Throws ArgumentNullException for both null and empty input. Example: for
        /// "Server=a;Encrypt=False" with encrypt true, Encrypt stays False while
        /// TrustServerCertificate takes the argument.
        /// </summary>
        public static string SetSqlDeployParams(this string connectionString, bool trustServerCertificate, bool encrypt)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString));
            }

            // Checks the raw text rather than the builder, because the builder reports defaults
            // for keys the string never set. Both spellings of the key count.
            var hasTrustServerCertificate = connectionString.IndexOf("trust server certificate=", StringComparison.OrdinalIgnoreCase) >= 0 || connectionString.IndexOf("trustservercertificate=", StringComparison.OrdinalIgnoreCase) >= 0;
            var hasEncrypt = connectionString.IndexOf("encrypt=", StringComparison.OrdinalIgnoreCase) >= 0;

            var builder = new SqlConnectionStringBuilder(connectionString);

            if (!hasTrustServerCertificate)
            {
                builder.TrustServerCertificate = trustServerCertificate;
            }

            if (!hasEncrypt)
            {
                builder.Encrypt = encrypt;
            }

            connectionString = builder.ConnectionString;
            return connectionString;
        }
    }
}
