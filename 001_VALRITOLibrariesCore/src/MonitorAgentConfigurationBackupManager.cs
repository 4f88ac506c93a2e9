/*
 * Stores and reads monitor agent configuration backups, keeping the configuration bytes
 * GZip-compressed in the database and handing callers uncompressed bytes. Insert fills a missing
 * hash with the MD5 of the uncompressed configuration, compresses, inserts, and decompresses the
 * returned row. Reads by id and updates also run the returned row through DecompressConfiguration.
 * Get and GetAllLightLatest return rows as the context gives them.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Queries;
using VALRITO.Libraries.Utils;
using VALRITO.Libraries.Model.Queries.Interfaces;

namespace VALRITO.Libraries.Core
{
    public class MonitorAgentConfigurationBackupManager : QueriesBaseManager<MonitorAgentConfigurationBackup>
    {
        private readonly MonitorAgentConfigurationBackups databaseContext;
        
        public MonitorAgentConfigurationBackupManager(string databaseConnectionString, string currentUser) : 
            base(databaseConnectionString, currentUser, new MonitorAgentConfigurationBackups(databaseConnectionString, currentUser))
        {
            // The cast holds because the base constructor received a new
            // MonitorAgentConfigurationBackups instance built in the same constructor call.
            databaseContext = (MonitorAgentConfigurationBackups)dynamicContext;
        }

        public List<MonitorAgentConfigurationBackup> Get(ItemSelect select, List<IQueryWhere> queryWhere, OrderedPagedResult limitResult)
        {
            return databaseContext.Select(select, queryWhere, limitResult);
        }

        public MonitorAgentConfigurationBackup Insert(MonitorAgentConfigurationBackup sourceConfigurationBackup, System.Guid correlationId)
        {
            // The hash is computed only when the caller left it null or empty, and it covers the
            // uncompressed bytes, since compression happens afterwards.
            if (string.IsNullOrEmpty(sourceConfigurationBackup.Hash))
            {
                using (MD5 md5Hash = MD5.Create())
                {
                    byte[] hash = md5Hash.ComputeHash(sourceConfigurationBackup.Configuration);

                    // BitConverter yields text like "A1-B2-..."; removing the dashes leaves a
                    // 32-character uppercase hex string for the 16-byte MD5.
                    sourceConfigurationBackup.Hash = System.BitConverter.ToString(hash).Replace("-", "");
                }
            }

            // Replaces the array on the caller's object, so until the insert returns that instance
            // holds compressed bytes.
            sourceConfigurationBackup.Configuration = Compress(sourceConfigurationBackup.Configuration);

            // The inserted row comes back from the context compressed and is decompressed here
            // before the caller sees it.
            return DecompressConfiguration(databaseContext.Insert(sourceConfigurationBackup, GetGuid(correlationId)));
        }
        
        public MonitorAgentConfigurationBackup Save(MonitorAgentConfigurationBackup sourceConfigurationBackup, System.Guid correlationId)
        {
            return DecompressConfiguration(databaseContext.Update(sourceConfigurationBackup, GetGuid(correlationId)));
        }

        public void Cleanup(System.Guid correlationId)
        {
            databaseContext.Cleanup(GetGuid(correlationId));
        }

        public void Delete(MonitorAgentConfigurationBackup sourceConfigurationBackup, System.Guid correlationId)
        {
            databaseContext.Delete(sourceConfigurationBackup, GetGuid(correlationId));
        }

        public MonitorAgentConfigurationBackup GetByMonitorAgentConfigurationBackupId(int id)
        {
            return DecompressConfiguration(databaseContext.SelectById(id));
        }

        /// <summary>
        /// The result is not passed through DecompressConfiguration.
        /// </summary>
        public List<MonitorAgentConfigurationBackup> GetAllLightLatest()
        {
            return databaseContext.SelectAllLightLatest();
        }

        /// <summary>
        /// Null and empty arrays are returned as they are, so they are stored without compression.
        /// </summary>
        private static byte[] Compress(byte[] bytes)
        {
            if (bytes != null && bytes.Length > 0)
            {
                return GZipCompressor.Compress(bytes);
            }

            return bytes;
        }

        /// <summary>
        /// Null objects and null or empty configurations pass through untouched; otherwise the
        /// object's own Configuration is replaced and the same instance is returned.
        /// </summary>
        private MonitorAgentConfigurationBackup DecompressConfiguration(MonitorAgentConfigurationBackup customValues)
        {
            if (customValues != null && customValues.Configuration != null && customValues.Configuration.Length > 0)
            {
                customValues.Configuration = GZipCompressor.Decompress(customValues.Configuration);
            }

            return customValues;
        }
    }
}
