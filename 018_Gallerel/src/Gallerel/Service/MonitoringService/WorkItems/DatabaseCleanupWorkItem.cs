/*
 * When the serial key is valid and no earlier run is active, this work item runs three cleanups in
 * a fixed order with one shared log helper and correlation id: old monitor events in writable log
 * databases, Monitoring Agent configuration backups, and monitor view status history. Each cleanup
 * catches its own exceptions and records them with LogError and an error audit entry, so a failure
 * in one does not skip the ones after it. The monitor event cleanup runs on every tick. The other
 * two keep their own in-memory last-run timestamps and run at most once per day. The retention
 * period comes from a system parameter cached for 15 minutes.
 */
using System;
using System.Linq;
using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using LazyCache;
using Gallerel.Service.MonitoringService.Models;

namespace Gallerel.Service.MonitoringService.WorkItems;

/// <summary>
///     Worker Item.
/// </summary>
internal class DatabaseCleanupWorkItem : CoreServiceWorkItem
{
    private readonly ExtendedServiceSettings _settings;

    private readonly MonitorEventManager monitorEventManager;
    private readonly LogDatabasesManager logDatabaseManager;
    private readonly MonitorAgentConfigurationBackupManager monitorAgentConfigurationBackupManager;
    private readonly MonitorViewManager monitorViewManager;

    /// <summary>
    /// Set at the start of Run and cleared in its finally block, so overlapping ticks skip instead
    /// of running the cleanups twice.
    /// </summary>
    private bool isRunning { get; set; }

    /// <summary>
    /// Defaults to DateTime.MinValue, so the first run after construction always cleans. Kept only
    /// in memory, so a new instance cleans again at once.
    /// </summary>
    private DateTime backupCleanLast;
    private DateTime monitorViewHistoryCleanLast;
    private readonly IAppCache _cache;

    internal DatabaseCleanupWorkItem(double interval, string currentUser, ref IServiceSettings settings)
        : base(interval, currentUser, ref settings)
    {
        WorkItemName = "DatabaseCleanupWorkItem";
        _settings = (ExtendedServiceSettings)settings;
        // Caches system parameter reads in the cache CacheManager gives for this connection
        // string.
        _cache = new CachingService(VALRITO.Libraries.Common.Cache.CacheManager.Instance.GetCache(settings.ConnectionString));

        monitorEventManager = new MonitorEventManager(settings.ConnectionString, currentUser);
        logDatabaseManager = new LogDatabasesManager(settings.ConnectionString, currentUser);
        monitorAgentConfigurationBackupManager = new MonitorAgentConfigurationBackupManager(settings.ConnectionString, currentUser);
        monitorViewManager = new MonitorViewManager(settings.ConnectionString, currentUser);
    }

    protected override void Run()
    {
        // Skips the run while an earlier one is active. The flag is reset once all three
        // cleanups return or one of them throws.
        if (IsSerialKeyValid && !isRunning)
        {
            isRunning = true;
            try
            {

            // One helper and correlation id are shared by all three cleanups, tying their audit
            // entries to this run.
            LogAuditHelper logAuditHelper = new LogAuditHelper("Monitoring Service", "Database Cleanup Worker");
            logAuditHelper.CorrelationId = VALRITO.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

            CleanupMonitorEvents(logAuditHelper);
            CleanupAgentBackups(logAuditHelper);
            CleanupMonitorViewHistory(logAuditHelper);
            }
            finally
            {
                isRunning = false;
            }
        }
    }

    private void CleanupMonitorEvents(LogAuditHelper logAuditHelper)
    {
        string message = string.Empty;

        try
        {
            logAuditHelper.StartTimer();

            // Cached for 15 minutes, so a changed parameter takes effect within that window. If
            // the value is not an integer, int.Parse throws and the outer catch skips the whole
            // event cleanup.
            int keepdays = _cache.GetOrAdd(SystemParameterKeys.DaysToKeepMonitorEvents, () => int.Parse(systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMonitorEvents).Value), DateTimeOffset.Now.AddMinutes(15));
            // Example: keepdays 30 puts the cutoff 30 days before the current UTC time; a negative
            // value would move it into the future.
            DateTime dateTimeDiff = DateTime.UtcNow.AddDays(-keepdays);
            // Read-only log databases and those whose StartDate is on or after the cutoff are left
            // out.
            var logDatabases = logDatabaseManager.GetAll().Where(ld => ld.IsReadOnly == false && ld.StartDate < dateTimeDiff).ToList();

            message = string.Format("Starting the cleanup of Monitor Events older than {0} days from {1} Log Databases.", keepdays, logDatabases.Count);
            auditManager.Save(logAuditHelper.CreateLog(message, VALRITO.Libraries.Model.Log.LogAuditStatus.Pending, LogAuditLevel.Information));

            foreach (LogDatabase logDatabase in logDatabases)
            {
                // Unavailable databases get a warning and an audit entry and are tried again only
                // on a later run.
                if (logDatabaseManager.IsAvailable(logDatabase))
                {
                    try
                    {
                        // A failure in one database is recorded and the loop moves on to the next
                        // database.
                        monitorEventManager.DeleteOldMonitorEvents(logDatabase, logAuditHelper.CorrelationId.Value);
                    }
                    catch (Exception e)
                    {
                        message = string.Format(
                                     "Failed to cleanup old Monitor Events older than '{0}' days from database: '{1}'. Error: '{2}'",
                                     keepdays,
                                     logDatabase.DatabaseOnServerToString(),
                                     e.Message);

                        LogError(message, e);
                        auditManager.Save(logAuditHelper.CreateLog(message, VALRITO.Libraries.Model.Log.LogAuditStatus.CompleteWithFailures, LogAuditLevel.Error));
                    }
                }
                else
                {
                    message = string.Format(
                                 "Failed to cleanup old Monitor Events older than '{0}' days from database: '{1}' since it is not available at the moment.",
                                 keepdays,
                        logDatabase.DatabaseOnServerToString());

                    LogWarning(message);
                    auditManager.Save(logAuditHelper.CreateLog(message, VALRITO.Libraries.Model.Log.LogAuditStatus.CompleteWithFailures, LogAuditLevel.Warning));
                }
            }

            // This completion entry is saved after the loop, whether or not individual databases
            // failed.
            message = string.Format("The cleanup of old Monitor Events ran to completion");
            auditManager.Save(logAuditHelper.CreateLog(message, VALRITO.Libraries.Model.Log.LogAuditStatus.Complete, LogAuditLevel.Information));
            message = "Cleaning up Deleted Resources that have not been touched for the default period...";
            // Reached only if nothing above threw; any failure before this point skips the
            // deleted-resource cleanup for this run.
            monitorEventManager.DeleteDeletedResources(logAuditHelper.CorrelationId.Value);
        }
        catch (Exception e)
        {
            message = "Failed to cleanup old Monitor Events. Error: '" + e.Message + "'";
            LogError(message, e);
            auditManager.Save(logAuditHelper.CreateLog(message, VALRITO.Libraries.Model.Log.LogAuditStatus.CompleteWithFailures, LogAuditLevel.Error));
        }
    }

    private void CleanupAgentBackups(LogAuditHelper logAuditHelper)
    {
        string message = string.Empty;

        try
        {
            // Once per day.
            if (backupCleanLast == DateTime.MinValue || backupCleanLast < DateTime.UtcNow.AddDays(-1))
            {
                // The timestamp is set before the cleanup, so a failed cleanup waits a full day
                // before it is tried again. Example: a run at 09:00 UTC makes the next one due
                // only after 09:00 UTC the next day.
                backupCleanLast = DateTime.UtcNow;

                logAuditHelper.StartTimer();

                message = string.Format("Start cleanup of old Monitoring Agent backup configurations");
                auditManager.Save(logAuditHelper.CreateLog(message, VALRITO.Libraries.Model.Log.LogAuditStatus.Pending, LogAuditLevel.Information));

                // Deletion rules live in the manager; this method only schedules the call and
                // audits it.
                monitorAgentConfigurationBackupManager.Cleanup(logAuditHelper.CorrelationId.Value);

                message = string.Format("The cleanup of old Monitoring Agent backup configurations ran to completion");
                auditManager.Save(logAuditHelper.CreateLog(message, VALRITO.Libraries.Model.Log.LogAuditStatus.Complete, LogAuditLevel.Information));
            }
        }
        catch (Exception e)
        {
            message = "Failed to cleanup old Monitoring Agent backup configurations. Error: '" + e.Message + "'";
            LogError(message, e);
            auditManager.Save(logAuditHelper.CreateLog(message, VALRITO.Libraries.Model.Log.LogAuditStatus.CompleteWithFailures, LogAuditLevel.Error));
        }
    }

    private void CleanupMonitorViewHistory(LogAuditHelper logAuditHelper)
    {
        string message = string.Empty;

        try
        {
            // Once per day.
            if (monitorViewHistoryCleanLast == DateTime.MinValue || monitorViewHistoryCleanLast < DateTime.UtcNow.AddDays(-1))
            {
                // Set before the cleanup, like the backup timestamp, so a failure also waits a
                // day.
                monitorViewHistoryCleanLast = DateTime.UtcNow;

                logAuditHelper.StartTimer();

                message = string.Format("Start cleanup of old Monitoring View History Events");
                auditManager.Save(logAuditHelper.CreateLog(message, VALRITO.Libraries.Model.Log.LogAuditStatus.Pending, LogAuditLevel.Information));

                // Passes the nullable correlation id as it is, while the other cleanups pass its
                // Value.
                monitorViewManager.CleanupStatusHistory(logAuditHelper.CorrelationId);

                message = string.Format("The cleanup of old Monitor View History Events ran to completion");
                auditManager.Save(logAuditHelper.CreateLog(message, VALRITO.Libraries.Model.Log.LogAuditStatus.Complete, LogAuditLevel.Information));
            }
        }
        catch (Exception e)
        {
            message = "Failed to cleanup old Monitor View History Events. Error: '" + e.Message + "'";
            LogError(message, e);
            auditManager.Save(logAuditHelper.CreateLog(message, VALRITO.Libraries.Model.Log.LogAuditStatus.CompleteWithFailures, LogAuditLevel.Error));
        }
    }
}
