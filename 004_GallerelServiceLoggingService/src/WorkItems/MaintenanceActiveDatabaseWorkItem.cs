/*
 * Runs nightly index maintenance for the active log database. Run checks the serial key and the
 * DatabaseMaintenance system parameter. When the clock is inside the 03:00–04:00 window,
 * ReindexActiveDatabase asks for the fragmented-index report. If the report lists any indexes, it
 * pauses the clean-active and active event-processing work items, reorganizes the indexes through
 * ReorganizeIndexOnDatabase, then resumes both items. GetMaxWaitTime limits each pause wait to one
 * hour after Run read the clock, and each completed run re-arms the timer for the next window
 * start.
 */
using System;
using System.Linq;
using log4net;
using Newtonsoft.Json;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.SystemParameters;
using VALRITO.Libraries.Model.Log;
using VALRITO.Models.Generic.Base.Time;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.WorkItems.Base;
using VALRITO.Libraries.Utils.Helpers;

namespace Gallerel.Service.LoggingService.WorkItems
{
    internal class MaintenanceActiveDatabaseWorkItem : CoreServiceWorkItem
    {
        private readonly LogDatabasesManager _logDatabasesManager;

        private static readonly ILog _log = LogManager.GetLogger("MaintenanceActiveDatabaseWorkItem");

        internal MaintenanceActiveDatabaseWorkItem(double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            WorkItemName = "MaintenanceActiveDatabaseWorkItem";

            _logDatabasesManager = new LogDatabasesManager(settings.ConnectionString, currentUser);
        }

        protected override void Run()
        {
            // The audit helper and its correlation id are built before the serial-key check, so
            // every Run gets a fresh one even when it does nothing.
            var logAuditHelper = new LogAuditHelper("Logging Service", "Maintenance Active Database Worker", null)
            {
                CorrelationId = SequentialGuid.NewSequentialGuid()
            };

            logAuditHelper.StartTimer();

            try
            {
                if (IsSerialKeyValid)
                {
                    var systemParameter = systemParameterManager.GetByKey(SystemParameterKeys.DatabaseMaintenance);

                    if (systemParameter != null)
                    {
                        try
                        {
                            var parameter = JsonConvert.DeserializeObject<DatabaseMaintenance>(systemParameter.Value);

                            // Only an explicit Enabled=false stops maintenance; a missing
                            // parameter or a JSON null counts as enabled. This return, and the one
                            // after unreadable JSON, skips UpdateInterval, so the timer keeps its
                            // current interval.
                            if (parameter != null && !parameter.Enabled)
                            {
                                _log.Debug($"Skip daily database maintenance of active database since disabled");
                                return;
                            }
                        }
                        catch (Exception exception)
                        {
                            _log.Fatal($"Could not load DatabaseMaintenance from {systemParameter.Value}", exception);
                            return;
                        }
                    }

                    // now is read once and passed on, so GetMaxWaitTime measures the pause budget
                    // from this moment rather than from when the pausing starts.
                    var interval = new Interval(TimeSpan.FromHours(3), TimeSpan.FromHours(4));
                    var now = DateTime.Now.TimeOfDay;

                    if (interval.IsWithinInterval(now))
                    {
                        _log.Debug("Starting the daily database maintenance of the active database");
                        ReindexActiveDatabase(logAuditHelper, now);
                    }

                    var nextStart = interval.NextStart(DateTime.Now.TimeOfDay);
                    // Runs whether or not maintenance happened this tick, and sets the timer to
                    // the NextStart result plus 10 ms.
                    UpdateInterval(nextStart.TotalMilliseconds + 10);
                }
            }
            catch (Exception exception)
            {
                var message = "There is a problem to run the active maintenance worker item";
                // The failure is audited and logged but not rethrown. If it happened before
                // UpdateInterval, the previous interval stays in effect.
                auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Fail, LogAuditLevel.ErrorSystem));
                _log.Error(message, exception);
            }
        }

        private void ReindexActiveDatabase(LogAuditHelper logAuditHelper, TimeSpan now)
        {
            LogDatabase logDatabase = null;

            try
            {
                logDatabase = _logDatabasesManager.SelectActiveLogDatabase();

                var indexes = _logDatabasesManager.LogDatabaseReport_Indexes(logDatabase);

                if (indexes.Count > 0)
                {
                    var pausedEventProcessingThreads = false;
                    // Single throws unless exactly one work item of each type exists. The catch at
                    // the end of this method logs that exception, and maintenance is skipped.
                    var cleanActive = workItemController.GetWorkItems().Single(wi => wi.GetType() == typeof(CleanActiveDatabaseWorkItem));

                    var processingActive = workItemController.GetWorkItems()
                        .Single(wi => wi.GetType() == typeof(EventProcessingActiveDatabaseWorkItem));

                    // A clean pass that is already running makes this run return without pausing
                    // anything and without logging. The next attempt comes when Run next finds the
                    // clock inside the window.
                    if (cleanActive.State == WorkItemState.Running)
                    {
                        return;
                    }

                    try
                    {
                        _log.Info($"Found {indexes.Count} indexes with high fragmentation count, will reorganize index after pausing active clean and processing threads");
                        // Set before Pause, so that if Pause or GetMaxWaitTime throws (for example
                        // a TimeoutException), the finally block still resumes both items.
                        pausedEventProcessingThreads = true;

                        cleanActive.Pause();
                        // Each wait is bounded by what is left of the one-hour budget.
                        // GetMaxWaitTime is called again before the second wait, so that wait gets
                        // only the time that remains.
                        cleanActive.HasPaused.WaitOne(GetMaxWaitTime(now));

                        processingActive.Pause();
                        processingActive.HasPaused.WaitOne(GetMaxWaitTime(now));

                        _log.Info("Start to reorganize indexes on active log " + logDatabase.DatabaseOnServerToString());
                        ReorganizeIndexOnDatabase(logAuditHelper, logDatabase);
                        _log.Info("Finished to reorganize indexes on active log " + logDatabase.DatabaseOnServerToString());
                    }
                    finally
                    {
                        if (pausedEventProcessingThreads)
                        {
                            // Resumes in the reverse order of pausing: processing first, then
                            // clean.
                            processingActive.Resume();
                            cleanActive.Resume();
                        }
                    }
                }
                else
                {
                    _log.Info("Found no indexes with high fragmentation count in active log " + logDatabase.DatabaseOnServerToString() + ", will wait until tomorrow");
                }
            }
            catch (Exception ex)
            {
                _log.Error((logDatabase != null) ? "Failed to reorganize indexes on active log " + logDatabase.DatabaseOnServerToString() : "Failed to reorganize indexes on active log database", ex);
            }
        }

        /// <summary>
        /// Returns how long a pause may still be awaited before one hour after now. Example: now
        /// 03:10 with the clock at 03:25 gives a limit of 04:10 and a 45-minute wait; at 04:10 or
        /// later it throws TimeoutException. From 23:00 on it returns a flat hour, because now plus
        /// one hour would pass midnight.
        /// </summary>
        private static TimeSpan GetMaxWaitTime(TimeSpan now)
        {
            if (now >= TimeSpan.FromHours(23))
            {
                return TimeSpan.FromHours(1);
            }

            var maxToPauseTime = now.Add(TimeSpan.FromHours(1));

            if (DateTime.Now.TimeOfDay >= maxToPauseTime)
            {
                throw new TimeoutException("Time to pause threads has reached it's max time");
            }

            return maxToPauseTime - DateTime.Now.TimeOfDay;
        }

        private void ReorganizeIndexOnDatabase(LogAuditHelper logAuditHelper, LogDatabase logDatabase)
        {
            string message;

            try
            {
                // IndexesReorganize returns the count of changed indexes, and only a positive
                // count is audited. Errors are audited and logged here and not rethrown.
                var indexChanges = _logDatabasesManager.IndexesReorganize(logDatabase);

                if (indexChanges > 0)
                {
                    message = $"ReorganizeIndexOnDatabase[{logDatabase.DatabaseOnServerToString()}]: Changed {indexChanges} indexes for increased performance";
                    auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Success, LogAuditLevel.Warning));
                    _log.Info(message);
                }
            }
            catch (Exception exception)
            {
                message = "Exception occurred during index reorganization on Log Database: '" + logDatabase.DatabaseOnServerToString() + "'. Error: " + exception.Message;
                auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Fail, LogAuditLevel.ErrorSystem));
                _log.Error(WorkItemName + " " + message, exception);
            }
        }
    }
}
