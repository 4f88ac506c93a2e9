/*
 * Runs nightly reindex and shrink of the non-active (archive) log databases. Run checks the serial
 * key and the DatabaseMaintenance system parameter. Inside the 03:00–04:00 window it calls
 * ReindexAndShrinkArchiveDatabases, then re-arms the timer for the next window start. That method
 * skips everything when all the databases share one server that is in an availability group.
 * Otherwise it pauses the clean-archive and archive event-processing work items, reorganizes
 * fragmented indexes and shrinks each database that is outside an availability group, totals the
 * megabytes saved, and resumes both items in a finally block.
 */
namespace Gallerel.Service.LoggingService.WorkItems
{
    using log4net;
    using Newtonsoft.Json;
    using System;
    using System.Linq;
    using VALRITO.Libraries.Common.Generic;
    using VALRITO.Libraries.Common.Sql;
    using VALRITO.Libraries.Core;
    using VALRITO.Libraries.CoreServices;
    using VALRITO.Libraries.Model.Api.v4.LogDatabaseReport;
    using VALRITO.Libraries.Model.Config;
    using VALRITO.Libraries.Model.Config.SystemParameters;
    using VALRITO.Libraries.Model.Log;
    using VALRITO.Models.Generic.Base.Time;
    using VALRITO.Libraries.Service.Contracts;
    using VALRITO.Libraries.Service.WorkItems.Base;
    using VALRITO.Libraries.Utils.Helpers;

    internal class MaintenanceArchiveDatabaseWorkItem : CoreServiceWorkItem
    {
        private readonly LogDatabasesManager _logDatabasesManager;

        private static readonly ILog _log = LogManager.GetLogger("MaintenanceArchiveDatabaseWorkItem");

        internal MaintenanceArchiveDatabaseWorkItem(double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            WorkItemName = "MaintenanceArchiveDatabaseWorkItem";

            _logDatabasesManager = new LogDatabasesManager(settings.ConnectionString, currentUser);
        }

        protected override void Run()
        {
            try
            {
                // An invalid serial key returns before any audit helper is created, and the
                // interval is left unchanged.
                if (!IsSerialKeyValid)
                {
                    return;
                }

                var logAuditHelper = new LogAuditHelper("Logging Service", "Maintenance Archive Database Worker", null)
                {
                    CorrelationId = SequentialGuid.NewSequentialGuid()
                };

                logAuditHelper.StartTimer();

                var systemParameter = systemParameterManager.GetByKey(SystemParameterKeys.DatabaseMaintenance);

                if (systemParameter != null)
                {
                    try
                    {
                        var parameter = JsonConvert.DeserializeObject<DatabaseMaintenance>(systemParameter.Value);

                        // Only an explicit Enabled=false disables maintenance; a missing parameter
                        // or a JSON null goes ahead. This return and the one after a JSON error
                        // both skip UpdateInterval, so the timer keeps its current interval.
                        if (parameter != null && !parameter.Enabled)
                        {
                            _log.Debug($"Skip daily database maintenance of archive database since disabled");
                            return;
                        }
                    }
                    catch (Exception exception)
                    {
                        _log.Fatal($"Could not load DatabaseMaintenance from {systemParameter.Value}", exception);
                        return;
                    }
                }

                var interval = new Interval(TimeSpan.FromHours(3), TimeSpan.FromHours(4));
                // Captured once; GetMaxWaitTime measures the pause budget from this time.
                var now = DateTime.Now.TimeOfDay;

                if (interval.IsWithinInterval(now))
                {
                    _log.Debug($"Start daily database maintenance of archive database");
                    ReindexAndShrinkArchiveDatabases(logAuditHelper, now);
                }

                var nextStart = interval.NextStart(DateTime.Now.TimeOfDay);
                // Sets the timer to the NextStart result plus 10 ms.
                UpdateInterval(nextStart.TotalMilliseconds + 10);
            }
            catch (Exception exception)
            {
                // Failures at this level are only logged, not audited.
                _log.Error("Failed with daily database maintenance of archive database", exception);
            }
        }

        private void ReindexAndShrinkArchiveDatabases(LogAuditHelper logAuditHelper, TimeSpan now)
        {
            var message = string.Empty;
            // true is passed as it stands. This list drives both the availability-group checks and
            // the shrink loop, and an empty list makes the method do nothing.
            var databases = _logDatabasesManager.SelectAllNoneActive(true);

            if (databases.Count > 0)
            {
                var availabilityGroup = false;

                // When every database is on the same server, one availability-group lookup through
                // the first database's connection decides for all of them. A positive answer skips
                // the whole method without pausing anything. With several servers this check is
                // not made, and each database is checked in the loop instead.
                if (databases.Select(db => db.Server).Distinct().Count() == 1)
                {
                    try
                    {
                        var mssqlManager = new MicrosoftSqlServerManager(databases.First().GetConnectionString());
                        var ag = mssqlManager.GetAvailabilityGroup();

                        if (ag != null)
                        {
                            availabilityGroup = true;
                        }
                    }
                    catch (Exception exception)
                    {
                        // A failed lookup is audited and logged, then treated as no availability
                        // group, so maintenance continues.
                        message = $"There is a problem to get information about the availability group for database '{databases.First().Database}' on server: {databases.First().Server}";
                        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Fail, LogAuditLevel.ErrorSystem));
                        _log.Error(message, exception);
                    }
                }

                if (!availabilityGroup)
                {
                    var pausedEventProcessingThreads = false;

                    // Single throws unless exactly one work item of each type exists. That
                    // exception is not caught in this method; it reaches Run's catch and is logged
                    // there.
                    var cleanArchive = workItemController.GetWorkItems().Single(wi => wi.GetType() == typeof(CleanArchiveDatabaseWorkItem));
                    var processingArchive = workItemController.GetWorkItems().Single(wi => wi.GetType() == typeof(EventProcessingArchiveDatabaseWorkItem));

                    // A running clean pass makes this run give up, and this is audited as Fail at
                    // Error level. Run then re-arms the timer for the next window.
                    if (cleanArchive.State == WorkItemState.Running)
                    {
                        message = $"The CleanArchive thread is still running; hence the '{WorkItemName}' bails to perform re-index and shrink of {databases.Count} archive Log databases";
                        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Fail, LogAuditLevel.Error));
                        _log.Info(message);
                        return;
                    }

                    try
                    {
                        _log.Debug(WorkItemName + " is requesting to run exclusively pause two interfering threads");
                        // Set before Pause, so that a TimeoutException from GetMaxWaitTime or a
                        // failing Pause still reaches the resume calls in the finally block.
                        pausedEventProcessingThreads = true;

                        cleanArchive.Pause();
                        // GetMaxWaitTime is evaluated again for each wait, so the two waits share
                        // one budget that ends one hour after now.
                        cleanArchive.HasPaused.WaitOne(GetMaxWaitTime(now));

                        processingArchive.Pause();
                        processingArchive.HasPaused.WaitOne(GetMaxWaitTime(now));

                        message = $"Start shrink of {databases.Count} Log databases";
                        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Processed, LogAuditLevel.Warning));
                        _log.Info(message);

                        long savedMegabytesFromShrink = 0;

                        foreach (var logDatabase in databases)
                        {
                            // Each database is checked again here. The earlier lookup ran only
                            // when all databases shared one server, and a failure at this point is
                            // likewise treated as no availability group.
                            var availabilityGroupOnLogDatabase = false;

                            try
                            {
                                var mssqlManager = new MicrosoftSqlServerManager(logDatabase.GetConnectionString());
                                var ag = mssqlManager.GetAvailabilityGroup();

                                if (ag != null)
                                {
                                    availabilityGroupOnLogDatabase = true;
                                }
                            }
                            catch (Exception exception)
                            {
                                message = $"There is a problem to get information about the availability group for database '{logDatabase.Database}' on server: {logDatabase.Server}";
                                auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Fail, LogAuditLevel.ErrorSystem));
                                _log.Error(message, exception);
                            }

                            if (!availabilityGroupOnLogDatabase)
                            {
                                try
                                {
                                    // ReorganizeIndexOnDatabase handles its own exceptions, so
                                    // this catch mainly covers the index report query. Either way,
                                    // the shrink below is still attempted.
                                    if (_logDatabasesManager.LogDatabaseReport_Indexes(logDatabase).Any())
                                    {
                                        _log.Debug("Maintenance: Reorganize index of Log " + logDatabase.DatabaseOnServerToString());
                                        ReorganizeIndexOnDatabase(logAuditHelper, logDatabase);
                                    }
                                }
                                catch (Exception exception)
                                {
                                    message = "Exception occurred during reorganize of Log " + logDatabase.DatabaseOnServerToString() + ", Error: " + exception.Message;
                                    auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Fail, LogAuditLevel.ErrorSystem));
                                    _log.Error(WorkItemName + " " + message, exception);
                                }

                                try
                                {
                                    // Size is read before and after Shrink. The difference is
                                    // added to the total even when it is zero or negative, but
                                    // only a positive saving is audited. Example: 500 MB before
                                    // and 350 MB after adds 150 to the total and audits "saved 150
                                    // MB".
                                    var mbBefore = _logDatabasesManager.SizeInMegabyte(logDatabase);
                                    _logDatabasesManager.Shrink(logDatabase);
                                    var mbAfter = _logDatabasesManager.SizeInMegabyte(logDatabase);

                                    var saved = mbBefore - mbAfter;
                                    savedMegabytesFromShrink += saved;

                                    if (saved > 0)
                                    {
                                        message = string.Format("Shrink of {0} saved {1} MB", logDatabase.DatabaseOnServerToString(), saved);
                                        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Processed, LogAuditLevel.Warning));
                                        _log.Info(message);
                                    }
                                }
                                catch (Exception exception)
                                {
                                    message = "Exception occurred during shrink of Log " + logDatabase.DatabaseOnServerToString() + ", Error: " + exception.Message;
                                    auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Fail, LogAuditLevel.ErrorSystem));
                                    _log.Error(WorkItemName + " " + message, exception);
                                }
                            }
                            else
                            {
                                // Databases in an availability group are neither reorganized nor
                                // shrunk.
                                _log.Debug("Maintenance: Skip shrink for Always On databases, Log " + logDatabase.DatabaseOnServerToString());
                            }
                        }

                        // The total appears in the final message only when it is positive.
                        message = savedMegabytesFromShrink > 0
                            ? $"Completed shrink of Log databases, saved a total disk space of {savedMegabytesFromShrink} MB"
                            : "Completed shrink of Log databases";
                        
                        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Success, LogAuditLevel.Warning));
                        _log.Info(message);
                    }
                    finally
                    {
                        // Resumes clean first, then processing, the same order in which they were
                        // paused.
                        if (pausedEventProcessingThreads)
                        {
                            _log.Debug(WorkItemName + " is no longer required to run exclusively resuming archive clean and processing threads");

                            cleanArchive.Resume();
                            processingArchive.Resume();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns how long a pause may still be awaited before one hour after now. Example: now
        /// 03:10 with the clock at 03:30 gives 40 minutes. A clock at or past 04:10 throws
        /// TimeoutException, which ends the shrink after the finally block resumes both items. From
        /// 23:00 on it returns a flat hour, because now plus one hour would pass midnight.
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
                // Only a positive count of changed indexes is audited. Errors are audited and
                // logged here and not rethrown, so the caller goes on to the shrink.
                var indexChanges = _logDatabasesManager.IndexesReorganize(logDatabase);

                if (indexChanges > 0)
                {
                    message = $"Reorganized of {logDatabase.DatabaseOnServerToString()} changed {indexChanges} indexes to increase performance";
                    auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Success, LogAuditLevel.Warning));
                    _log.Info(message);
                }
            }
            catch (Exception exception)
            {
                message = "Exception occurred during reorganize of indexes on Log " + logDatabase.DatabaseOnServerToString() + ", Error: " + exception.Message;
                auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Fail, LogAuditLevel.ErrorSystem));
                _log.Error(WorkItemName + " " + message, exception);
            }
        }
    }
}
