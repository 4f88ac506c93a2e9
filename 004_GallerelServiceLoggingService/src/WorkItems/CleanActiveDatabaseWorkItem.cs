/*
 * Runs one cleanup pass on the active log database while its maintenance and event-processing work
 * items are paused. Run exits at once without a valid serial key, and also exits when the
 * maintenance item is stopped. Otherwise it pauses both siblings, waiting for each within the
 * window from GetMaxWaitTime, then loads the active database and deletes in order: message data
 * for missing events when active BizTalk log agents exist, old events and data, old events lacking
 * data and context once the database is over a week old, duplicated data and context, and log
 * audits past retention. Exceptions inside the try are logged and audited rather than rethrown,
 * and the finally block resumes whichever siblings were found.
 */
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model.BizTalkLogAgent;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.WorkItems.Base;
using VALRITO.Libraries.Utils.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Service.LoggingService.WorkItems
{
    internal class CleanActiveDatabaseWorkItem : CleanDatabaseWorkItemBase
    {
        /// <summary>
        /// Passes 1 as the pause window in hours, so the siblings must pause within an hour of the
        /// run's captured start time.
        /// </summary>
        internal CleanActiveDatabaseWorkItem(double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings, nameof(CleanActiveDatabaseWorkItem), 1)
        {
        }

        protected override void Run()
        {
            if (!IsSerialKeyValid)
                return;

            // The same id is set on the audit helper and later passed to DeleteLogAudits.
            var correlationId = SequentialGuid.NewSequentialGuid();

            var logAuditHelper = new LogAuditHelper("Logging Service", "Database Cleanup Worker")
            {
                CorrelationId = correlationId
            };

            // Declared outside the try so the finally block can resume them; each stays null if
            // its lookup has not happened yet.
            WorkItem maintenanceActiveDatabaseWorkItem = null;
            WorkItem eventProcessingActiveDatabaseWorkItem = null;

            VALRITO.Libraries.Model.Config.LogDatabase logDatabase = null;

            try
            {
                // Holds the run's start time of day; GetMaxWaitTime adds the pause window to it,
                // so both waits below share one deadline.
                TimeSpan maxWaitTime = DateTime.Now.TimeOfDay;

                // Single throws if the controller holds no item or more than one item of this
                // type, and the outer catch then logs and audits it.
                maintenanceActiveDatabaseWorkItem = workItemController.GetWorkItems().Single(wi => wi.GetType() == typeof(MaintenanceActiveDatabaseWorkItem));

                // Returning here still runs the finally block, which resumes the maintenance item;
                // the event-processing item is still null and is skipped.
                if (maintenanceActiveDatabaseWorkItem.State == WorkItemState.Stop)
                    return;

                eventProcessingActiveDatabaseWorkItem = workItemController.GetWorkItems().Single(wi => wi.GetType() == typeof(EventProcessingActiveDatabaseWorkItem));

                maintenanceActiveDatabaseWorkItem.Pause();
                // Cleanup continues once WaitOne returns, signalled or timed out; if the deadline
                // has already passed, GetMaxWaitTime throws and the outer catch ends the run.
                maintenanceActiveDatabaseWorkItem.HasPaused.WaitOne(GetMaxWaitTime(maxWaitTime));

                eventProcessingActiveDatabaseWorkItem.Pause();
                eventProcessingActiveDatabaseWorkItem.HasPaused.WaitOne(GetMaxWaitTime(maxWaitTime));

                var logDatabasesManager = new LogDatabasesManager(_settings.ConnectionString, CurrentUser);
                logDatabase = logDatabasesManager.SelectActiveLogDatabase();

                // With no active database the run returns early, and the finally block still
                // resumes both items.
                if (logDatabase == null)
                {
                    _log.Info($"No active Log Database found. Skipping the database cleanup.");

                    return;
                }

                // The audit timer starts only after the pauses and the database lookup.
                logAuditHelper.StartTimer();

                var messageDataManager = new MessageDataManager(_settings.ConnectionString, CurrentUser);
                
                var eventManager = new EventManager(_settings.ConnectionString, CurrentUser);

                _log.Debug($"{WorkItemName} is starting a new run");

                List<VALRITO.Libraries.Model.Config.LogAgent> logAgents = null;
                var includeIntegrationArea = false;

                // A failure in this inner try is logged and audited but the run goes on. If
                // GetAllActive throws, includeIntegrationArea stays false and every later BizTalk
                // step is skipped; if only the delete throws, it stays true.
                try
                {
                    // Keeps agents whose BizTalkLogAgent exists and has IsActive equal to true.
                    logAgents = new LogAgentManager(_settings.ConnectionString, CurrentUser)
                        .GetAllActive()
                        .Where(la => la.BizTalkLogAgent is not null && la.BizTalkLogAgent.IsActive == true).ToList();


                    includeIntegrationArea = logAgents.Count > 0;

                    if (includeIntegrationArea)
                    {
                        _log.Info($"{WorkItemName} Delete incomplete instances days={missingEventsDays}");

                        messageDataManager.DeleteMessageDataForMissingEvents(logDatabase, logAgents,
                            missingEventsDays, logAuditHelper);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error($"Exception occurred during database cleanup DeleteMessageDataForMissingEvents", ex);
                    auditManager.Save(logAuditHelper.CreateLog($"Error during database cleanup DeleteMessageDataForMissingEvents: {ex.Message}", LogAuditStatus.Failed, LogAuditLevel.Error));
                }

                _log.Info($"Start deleting old events and data in the active database: {logDatabase?.DatabaseOnServerToString()}");

                // Special case here. First run of this job (some time after midnight)
                // The issue here is that "DeleteOldEventsAndData" has deleted all eventdata and context older than daily presets in ALL log databases.
                // To handle the delete of ALL eventdatacontext which are orphaned in all log databases.
                // We need to send information about the last date and time for last memory events (created in the code above.. logAgent.BizTalkLogAgent.Cache)
                // So that the deletion in deleteOldEventsAndData is excluding these events, as they are removed in next "else" clause.
                // Hope this info is enough to understand for the logic in next DeleteOldEvents call.
                eventManager.DeleteOldEventsAndData(logDatabase, logAuditHelper);
                
                // Stays empty when no BizTalk agents are active, so an empty list, never null,
                // reaches DeleteOldEventsWithNoDataAndContext.
                var lastDateTimeCacheValues = new List<LastDateTimeForTracked>();

                if (includeIntegrationArea)
                {
                    foreach (var logAgent in logAgents)
                    {
                        // Per-agent cache key built from LogAgentValueId, read from the cache
                        // created in the base class.
                        var key = $"LastDateTimeForTracked_BizTalk_{logAgent.LogAgentValueId}";

                        var cacheValue = _cache.Get<LastDateTimeForTracked>(key);

                        var expirationTimeStamp = cacheValue?.GetMinDateTime();

                        // A missing cache entry gives a null timestamp and is skipped. Example:
                        // database StartDate on the 1st, entry minimum on the 3rd, kept; entry
                        // minimum in the previous month, dropped.
                        if (expirationTimeStamp != null && expirationTimeStamp > logDatabase.StartDate)
                        {
                            lastDateTimeCacheValues.Add(cacheValue);
                        }
                    }
                }

                // Compared in local time; a database started 10 days ago passes, one started 3
                // days ago is skipped.
                if (DateTime.Now.AddDays(-7) > logDatabase.StartDate)
                {
                    _log.Info($"Start deleting old events with no data or context in the active Log Database: '{logDatabase.DatabaseOnServerToString()}' as more than one week has passed since the creation of this Log database. Include BizTalk: {includeIntegrationArea}, BizTalk Count: {lastDateTimeCacheValues.Count}");

                    eventManager.DeleteOldEventsWithNoDataAndContext(logDatabase, logAuditHelper, lastDateTimeCacheValues);
                }
                else
                {
                    _log.Info($"Skipped deleting old events with no data or context in the active Log Database: '{logDatabase.DatabaseOnServerToString()}' as less than one week has passed since the creation of this Log database. Include BizTalk: {includeIntegrationArea}, BizTalk Count: {lastDateTimeCacheValues.Count}");
                }

                // This ugly hack is to handle data created by BizTalk Integration Area reading from BAM data.
                if (includeIntegrationArea)
                {
                    _log.Info($"Start deleting flaws from the BizTalk logging process in Log Database: '{logDatabase.DatabaseOnServerToString()}'");

                    // Runs only when active BizTalk agents were found, and only after the other
                    // event deletions.
                    eventManager.DeleteDuplicatedDataAndContext(logDatabase, logAuditHelper);
                }

                _log.Info($"Successfully deleted old events and data from {logDatabase.DatabaseOnServerToString()}");
                
                // Delete old Log Audits.
                if (logDatabase.StartDate < DateTime.UtcNow.AddDays(-daysToKeepLogAudits))
                {
                    // Reached when StartDate is more than daysToKeepLogAudits days before now in
                    // UTC; with a setting of 30, a database started 40 days ago qualifies and one
                    // started 20 days ago does not.
                    _log.Info($"Start deleting Log Audits older than {daysToKeepLogAudits} days from {logDatabase.DatabaseOnServerToString()}.");

                    var nrOfAuditRows = messageDataManager.DeleteLogAudits(logDatabase, daysToKeepLogAudits, logAuditHelper, correlationId);
                    
                    _log.Info($"Finished the removal of Log Audits. In total, the system removed {nrOfAuditRows} entries from Log Database: '{logDatabase.DatabaseOnServerToString()}'.");
                }

                // Returning here still runs the finally block, so the siblings are resumed on
                // success too.
                return;
            }
            catch (Exception ex)
            {
                // Die a silent death :) Don't let this progress further up the chain where it can end up crashing the service.

                _log.Error($"Exception occurred during database cleanup", ex);
                // logDatabase may still be null when the failure came before the lookup, hence the
                // null-conditional.
                auditManager.Save(logAuditHelper.CreateLog($"There is a problem to perform the database cleanup on the active Log Database: {logDatabase?.DatabaseOnServerToString()}. {ex.Message}", LogAuditStatus.Failed, LogAuditLevel.Error));
            }
            finally
            {
                _log.Debug($"{WorkItemName} is no longer required to run exclusively, resuming the other threads");

                // Null-conditional because a failure before a lookup leaves that item null; Resume
                // is called on whichever item was found.
                maintenanceActiveDatabaseWorkItem?.Resume();
                eventProcessingActiveDatabaseWorkItem?.Resume();
            }
        }
    }
}
