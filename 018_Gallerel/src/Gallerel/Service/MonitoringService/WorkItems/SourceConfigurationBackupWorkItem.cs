/*
 * Each run backs up the configurations of active Monitoring Agents. It checks the serial key from
 * a cached customer name and product key, asks each active source for its configuration by Service
 * Bus Relay or the default method, and inserts a new backup only when the MD5 hash of the returned
 * text differs from the latest stored backup for that agent. Unlike the other work items, it
 * checks the key itself and does not use IsSerialKeyValid. A failure for one source is logged as a
 * warning and the loop continues. A failure outside the loop ends the run with an error entry.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Common.ProductSecurity;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Models.Generic.ProductSecurity;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using LazyCache;
using Gallerel.Service.MonitoringService.Helpers;
using Newtonsoft.Json;

namespace Gallerel.Service.MonitoringService.WorkItems;

/// <summary>
///     Worker Item.
/// </summary>
internal class SourceConfigurationBackupWorkItem : CoreServiceWorkItem
{
    private readonly IServiceSettings _setting;
    private readonly MonitorAgentManager _monitorAgentManager;
    private readonly MonitorAgentConfigurationBackupManager _monitorAgentConfigurationBackupManager;
    private readonly IAppCache _cache;

    internal SourceConfigurationBackupWorkItem(double interval, string currentUser, ref IServiceSettings settings)
        : base(interval, currentUser, ref settings)
    {
        WorkItemName = "SourceConfigurationBackupWorkItem";
        _setting = settings;

        _cache = new CachingService(CacheManager.Instance.GetCache(settings.ConnectionString));

        _monitorAgentManager = new MonitorAgentManager(settings.ConnectionString, currentUser);
        _monitorAgentConfigurationBackupManager = new MonitorAgentConfigurationBackupManager(settings.ConnectionString, currentUser);
    }

    protected override void Run()
    {
        LogAuditHelper logAuditHelper = new LogAuditHelper("Monitoring Service", "Source Configuration Backup Worker");
        logAuditHelper.CorrelationId = VALRITO.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

        string message = string.Empty;

        try
        {
            logAuditHelper.StartTimer();

            // Both values are cached for 15 minutes, so a changed key or name is picked up within
            // that window.
            var customerName = _cache.GetOrAdd(SystemParameterKeys.CustomerName, () => systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value, DateTimeOffset.Now.AddMinutes(15));
            var productKey = _cache.GetOrAdd(SystemParameterKeys.ProductKey, () => systemParameterManager.GetByKey(SystemParameterKeys.ProductKey).Value, DateTimeOffset.Now.AddMinutes(15));

            // Tries VerifyKey with 3 first and falls back to 1; the backup runs if either result
            // is valid.
            SerialKey serialKey = SerialKeyVerification.VerifyKey(3, customerName, productKey);

            if (!serialKey.IsValid)
            {
                serialKey = SerialKeyVerification.VerifyKey(1, customerName, productKey);
            }

            if (serialKey.IsValid)
            {
                var sources = _monitorAgentManager.GetAllActive();

                if (sources.Count > 0)
                {
                    // The latest stored backups are loaded once before the loop, so each source is
                    // compared with the state at the start of the run.
                    var agentConfigurations = _monitorAgentConfigurationBackupManager.GetAllLightLatest();

                    foreach (var source in sources)
                    {
                        try
                        {
                            ServerData serverData = null;

                            if (source.ConnectionType == ConnectionType.ServiceBusRelay)
                            {
                                // The connection type alone chooses the request method; any type
                                // other than ServiceBusRelay uses the default one.
                                serverData = MonitorAgentConfigurationBackupHelper.RequestMethodServiceBusRelay(source);
                            }
                            else
                            {
                                // Default method.
                                serverData = MonitorAgentConfigurationBackupHelper.RequestMethodDefault(source);
                            }

                            // Verify result.
                            if (serverData.HttpStatusCode == HttpStatusCode.OK && serverData.Result != null)
                            {
                                MonitorAgentConfigurationBackup monitorAgentConfigurationBackup = null;

                                // SingleOrDefault throws if more than one latest backup matches
                                // the agent. That exception, or one from a null MonitorAgentId, is
                                // caught per source.
                                monitorAgentConfigurationBackup = agentConfigurations.SingleOrDefault(obj => obj.MonitorAgent.MonitorAgentId.Value == source.MonitorAgentId.Value);

                                // Save to DB.
                                byte[] bytes = GetBytes(serverData.Result);
                                // The hash is taken over the UTF-8 bytes that are stored, so an
                                // unchanged configuration gives the same hash on the next run.
                                string hash = GetHash(bytes);

                                // Inserts when the agent has no earlier backup or its
                                // configuration changed; an identical configuration is not stored
                                // again.
                                if (monitorAgentConfigurationBackup == null || !hash.Equals(monitorAgentConfigurationBackup.Hash))
                                {
                                    var monitorAgentConfigurationBackupToSave = new MonitorAgentConfigurationBackup
                                    {
                                        MonitorAgent = source,
                                        Configuration = bytes,
                                        Hash = hash,
                                        Size = bytes.LongLength
                                    };

                                    // Throws if the result is not valid JSON, which the per-source
                                    // catch handles, so no backup is inserted. The version is
                                    // copied only when the JSON has a Version value.
                                    var configVersion = JsonConvert.DeserializeObject<ConfigVersion>(serverData.Result);
                                    if (configVersion != null && configVersion.Version != null)
                                        monitorAgentConfigurationBackupToSave.Version = configVersion.Version;

                                    _monitorAgentConfigurationBackupManager.Insert(monitorAgentConfigurationBackupToSave, logAuditHelper.CorrelationId.Value);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            message = string.Format("Gallerel Monitoring Service: Failure occurred when backing up agent configuration for Source: '{0}', SourceId: {1}", source.Name, source.MonitorAgentId);
                            LogWarning(message, e);

                            message = string.Format("Failure occurred when backing up agent configuration: '{0}', SourceId: {1}, Exception: '{2}'", source.Name, source.MonitorAgentId, e);
                            auditManager.Save(logAuditHelper.CreateLog(message, VALRITO.Libraries.Model.Log.LogAuditStatus.CompleteWithFailures, LogAuditLevel.Warning));
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            message = "Gallerel Monitoring Service: Failure occurred when backing up agent configurations";
            LogError(message, e);

            message = string.Format("Failure occurred when backing up source configurations, Exception: '{0}'", e);
            auditManager.Save(logAuditHelper.CreateLog(message, VALRITO.Libraries.Model.Log.LogAuditStatus.CompleteWithFailures, LogAuditLevel.Error));
        }
    }

    /// <summary>
    /// Encodes the configuration text as UTF-8 for storage and hashing.
    /// </summary>
    static byte[] GetBytes(string str)
    {
        return Encoding.UTF8.GetBytes(str);
    }

    /// <summary>
    /// Returns the MD5 digest as uppercase hex with the dashes removed, so 16 bytes give 32
    /// characters, matching the stored Hash it is compared with.
    /// </summary>
    static string GetHash(byte[] bytes)
    {
        string hash = null;
        using (MD5 md5 = MD5.Create())
        {
            hash = BitConverter
                    .ToString(md5.ComputeHash(bytes))
                    .Replace("-", "");
        }
        return hash;
    }

    /// <summary>
    /// Reads only the Version property from the returned configuration JSON; other properties are
    /// ignored.
    /// </summary>
    private class ConfigVersion
    {
        public string Version { get; set; }
    }
}
