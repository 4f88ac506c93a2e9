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
    internal class CleanArchiveDatabaseWorkItem : CleanDatabaseWorkItemBase
    {
        internal CleanArchiveDatabaseWorkItem(double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings, nameof(CleanArchiveDatabaseWorkItem), 23)
        {
        }

        //Exclusive
        protected override void Run()
        {
            if (!IsSerialKeyValid)
                return;

            var logAuditHelper = new LogAuditHelper("Logging Service", "Database Cleanup Worker")
            {
                CorrelationId = SequentialGuid.NewSequentialGuid()
            };

            // Single throws unless exactly one work item of each type is registered. This happens
            // before the try, so such an exception escapes Run and nothing is paused or resumed.
            var maintenanceArchiveDatabaseWorkItem = workItemController.GetWorkItems().Single(wi => wi.GetType() == typeof(MaintenanceArchiveDatabaseWorkItem));
            var eventProcessingArchiveDatabaseWorkItem = workItemController.GetWorkItems().Single(wi => wi.GetType() == typeof(EventProcessingArchiveDatabaseWorkItem));

            // This lookup also runs outside the try, so a failure here is not recorded as an audit
            // entry.
            var allIntegrationAreaLogAgents = new LogAgentManager(_settings.ConnectionString, CurrentUser)
                .GetAllActive().Where(la => la.BizTalkLogAgent is not null && la.BizTalkLogAgent.IsActive == true).ToList();

            // When no active BizTalk log agents exist, every integration-area step below is
            // skipped.
            var includeIntegrationArea = allIntegrationAreaLogAgents.Count > 0;

            try
            {
                TimeSpan maxWaitTime;
                // Records the start of the run. Both pause waits share this one deadline rather
                // than each getting a full window.
                maxWaitTime = DateTime.Now.TimeOfDay;

                var logDatabasesManager = new LogDatabasesManager(_settings.ConnectionString, CurrentUser);

                logAuditHelper.StartTimer();

                var messageDataManager = new MessageDataManager(_settings.ConnectionString, CurrentUser);
                var eventManager = new EventManager(_settings.ConnectionString, CurrentUser);

                // Returning here still runs the finally block, so Resume is called on both items
                // even though neither was paused.
                if (maintenanceArchiveDatabaseWorkItem.State == WorkItemState.Stop)
                    return;

                maintenanceArchiveDatabaseWorkItem.Pause();
                // The wait's result is ignored, so cleanup continues even if the worker has not
                // confirmed its pause within the window. GetMaxWaitTime can throw
                // TimeoutException, which the outer catch records as a failure.
                maintenanceArchiveDatabaseWorkItem.HasPaused.WaitOne(GetMaxWaitTime(maxWaitTime));

                eventProcessingArchiveDatabaseWorkItem.Pause();
                eventProcessingArchiveDatabaseWorkItem.HasPaused.WaitOne(GetMaxWaitTime(maxWaitTime));

                _log.Debug($"{WorkItemName} is running");

                // The list is materialised before the loop. Newest databases are processed first,
                // by StartDate. An exception for one database ends the whole loop, and the
                // remaining databases are left uncleaned.
                foreach (var logDatabase in
                    logDatabasesManager.SelectAllNoneActive(false).OrderByDescending(lt => lt.StartDate).ToList())
                {

                    if (includeIntegrationArea)
                    {
                        // This step has its own catch so that its failure is audited and the
                        // remaining cleanup of this database still runs.
                        try
                        {
                            _log.Info($"{WorkItemName} Delete incomplete instances days={missingEventsDays}");

                            messageDataManager.DeleteMessageDataForMissingEvents(logDatabase, allIntegrationAreaLogAgents, missingEventsDays, logAuditHelper);
                        }
                        catch (Exception ex)
                        {
                            _log.Error($"Exception occurred during database cleanup DeleteMessageDataForMissingEvents", ex);
                            auditManager.Save(logAuditHelper.CreateLog($"Error during database cleanup DeleteMessageDataForMissingEvents: {ex.Message}", LogAuditStatus.Failed, LogAuditLevel.Error));
                        }

                        CleanUpBizTalkLogAgentFlaws(eventManager, logDatabase, logAuditHelper);
                    }

                    _log.Info($"Start deleting old events and data in the archive Log Database: {logDatabase.DatabaseOnServerToString()}");

                    // Special case here. Last run of this job and schedule is... (daily at 22:00:00)
                    // The issue here is that "DeleteOldEventsAndData" has deleted all eventdata and context older than daily presets in ALL log databases.
                    // To handle the delete of ALL eventdatacontext which are orphaned in all log databases.
                    // We need to send information about the last date and time for last memory events (created in the code above.. logAgent.BizTalkLogAgent.Cache)
                    // So that the deletion in deleteOldEventsAndData is excluding these events, as they are removed in next "else" clause.
                    // Hope this info is enough to understand for the logic in next DeleteOldEvents call.
                    eventManager.DeleteOldEventsAndData(logDatabase, logAuditHelper);

                    // Stays null unless integration agents exist and the database ended within
                    // missingEventsDays. Callers below must accept null, and the log lines print
                    // an empty count in that case.
                    List<LastDateTimeForTracked> lastDateTimeCacheValues = null;

                    if (includeIntegrationArea)
                    {
                        // "IncludeIntegrationArea" is only necessary here, as we do not erase more old data that "expired"
                        // from older log databases, than the ones with less or just enough old data (retention presets).

                        if (logDatabase.EndDate > DateTime.Now.AddDays(-missingEventsDays))
                        {
                            lastDateTimeCacheValues = new List<LastDateTimeForTracked>();

                            foreach (var logAgent in allIntegrationAreaLogAgents)
                            {
                                var key = $"LastDateTimeForTracked_BizTalk_{logAgent.LogAgentValueId}";

                                // The cache lookup returns nothing for an agent with no cached
                                // entry, and that agent is then skipped.
                                var cacheValue = _cache.Get<LastDateTimeForTracked>(key);

                                var expirationTimeStamp = cacheValue?.GetMinDateTime();

                                // An entry is kept only if its earliest timestamp falls after this
                                // database started, because only then can it refer to events
                                // stored in this database.
                                if (expirationTimeStamp != null && expirationTimeStamp > logDatabase.StartDate)
                                {
                                    lastDateTimeCacheValues.Add(cacheValue);
                                }
                            }
                        }
                    }

                    // Cleanup left when all BizTalkLogAgent data are deleted. However this should only occur for log databases that are older than 7 days.
                    if (DateTime.Now.AddDays(-7) > logDatabase.StartDate)
                    {
                        _log.Info($"Start deleting old events with no data or context in the archive Log Database: '{logDatabase.DatabaseOnServerToString()}' as more than one week has passed since the creation of this Log database. Include BizTalk: {includeIntegrationArea}, BizTalk Count: '{lastDateTimeCacheValues?.Count}'");

                        eventManager.DeleteOldEventsWithNoDataAndContext(logDatabase, logAuditHelper, lastDateTimeCacheValues);
                    }
                    else
                    {
                        _log.Info($"Skipped deleting old events with no data or context in the archive Log Database: '{logDatabase.DatabaseOnServerToString()}' as less than one week has passed since the creation of this Log database. Include BizTalk: {includeIntegrationArea}, BizTalk Count: '{lastDateTimeCacheValues?.Count}'");
                    }
                    
                    _log.Info($"Successfully deleted old events and data from {logDatabase.DatabaseOnServerToString()}");

                    // Delete old Log Audits.
                    if (logDatabase.StartDate < DateTime.UtcNow.AddDays(-daysToKeepLogAudits))
                    {
                        _log.Info($"Delete Log Audits older than days={daysToKeepLogAudits} from {logDatabase.DatabaseOnServerToString()}");

                        var nrOfAuditRows = messageDataManager.DeleteLogAudits(logDatabase, daysToKeepLogAudits, logAuditHelper, logAuditHelper.CorrelationId);
                        
                        _log.Info($"Removed {nrOfAuditRows} Log Audits that was old from {logDatabase.DatabaseOnServerToString()}");
                    }
                }

                // Returning still runs the finally block, so both paused workers are resumed.
                return;
            }
            catch (Exception ex)
            {
                // Die a silent death :) Don't let this progress further up the chain where it can end up crashing the service.
                _log.Error($"There is a problem with the cleanup of an Archive Log Database", ex);
                // Recording the failure as an audit entry is the only report of it. The exception
                // is not rethrown.
                auditManager.Save(logAuditHelper.CreateLog($"There is a problem with the cleanup of an Archive Log Database: {ex.Message}", LogAuditStatus.Failed, LogAuditLevel.Error));
            }
            finally
            {
                _log.Debug($"{WorkItemName} is no longer required to run exclusively resume other threads");
                // Resume is called even when the run returned early before Pause was called.
                maintenanceArchiveDatabaseWorkItem.Resume();
                eventProcessingArchiveDatabaseWorkItem.Resume();
            }
        }

        /// <summary>
        /// Duplicates are removed only from databases that ended within the last 10 days, measured
        /// in UTC. Older databases are left as they are.
        /// </summary>
        private void CleanUpBizTalkLogAgentFlaws(
            EventManager eventManager,
            VALRITO.Libraries.Model.Config.LogDatabase logDatabase, 
            LogAuditHelper logAuditHelper)
        {
            if(logDatabase.EndDate > DateTime.UtcNow.AddDays(-10))
            { 
                eventManager.DeleteDuplicatedDataAndContext(logDatabase, logAuditHelper);
            }
        }
    }
}
