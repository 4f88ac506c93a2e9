/*
 * Copies tracked message data and then tracked events from BizTalk for one log agent on each timer
 * run. Each phase repeats its copy call in batches for up to about 30 seconds, and keeps going
 * only while batches come back full or nearly full. The last results are kept in fields and passed
 * back to the managers as resume points across runs. Known failure messages are recognised by
 * their text: the batch size is doubled, the data phase pauses on missing parts, or events are
 * retried with second granularity. After each successful batch, the last timestamps are written to
 * the shared cache under a key per agent value id.
 */
using System;
using System.Diagnostics;
using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Common.Time;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model;
using VALRITO.Libraries.Model.BizTalkLogAgent;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using LazyCache;

namespace Gallerel.Service.LoggingService.BizTalk.WorkItems
{
    internal class CopyTrackedEventsAndDataWorkItem : CoreServiceWorkItem
    {
        private readonly EventManager eventManager;
        private readonly MessageDataManager messageDataManager;
        private readonly LogAgent _logAgent;
        private readonly IServiceSettings _settings;
        private readonly IAppCache _cache;
        /// <summary>
        /// Null until the first event copy. Afterwards it is the resume point for the next
        /// CopyTrackedEvents call and the value the loop condition checks.
        /// </summary>
        private DTACopyTrackedEvents lastEvents;
        private DTACopyTrackedData lastData;
        /// <summary>
        /// False at first. It is set to true when missing parts stop the data phase, so that the
        /// next CopyTrackedData call continues past them. A successful copy sets it back to false.
        /// </summary>
        private bool continueOnMissingParts;

        internal CopyTrackedEventsAndDataWorkItem(double interval, string currentUser, LogAgent logAgent, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            WorkItemName = $@"CopyTrackedEventsAndDataWorkItem({logAgent.LogAgentValueId})";

            _settings = settings;

            // Cache
            var cache = CacheManager.Instance.GetCache(_settings.ConnectionString);
            _cache = new CachingService(cache);

            _logAgent = logAgent;

            // Managers
            eventManager = new EventManager(settings.ConnectionString, currentUser);
            messageDataManager = new MessageDataManager(settings.ConnectionString, currentUser);
        }

        protected override void Run()
        {
            // Create audit entry and correlation id for the run
            string logText;

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // The buffer is slack that lets a nearly full data batch count as full. With
            // MaxNumberOfDataRows 500 the buffer is 10, so 490 inserted rows give 490+10>=500 and
            // the loop fetches again, while 489 stops it. A maximum from 100 to 499 gets 5, and a
            // maximum below 100 needs a completely full batch.
            var buffer = 0;

            if (_logAgent.BizTalkLogAgent.MaxNumberOfDataRows >= 500)
            {
                buffer = 10;
            }
            else if (_logAgent.BizTalkLogAgent.MaxNumberOfDataRows >= 100)
            {
                buffer = 5;
            }

            var audit = new LogAuditHelper("Logging Service - BizTalk", "Copy tracked events and data worker")
            {
                CorrelationId = SequentialGuid.NewSequentialGuid()
            };

            audit.StartTimer();
            
            // After an exception, lastData still holds the previous result, so the loop condition
            // decides about another attempt using the last successful batch. A null lastData ends
            // the phase.
            do
            {
                try
                {
                    lastData = messageDataManager.CopyTrackedData(
                            _logAgent.BizTalkLogAgent.MaxNumberOfDataRows,
                            (int)_logAgent.LogAgentValueId,
                            lastData,
                            continueOnMissingParts,
                            audit.CorrelationId);

                    // Save last seen datetime
                    SetLastTrackedData();

                    // Reset for next time
                    continueOnMissingParts = false;
                }
                catch (System.Exception ex)
                {
                    // The error text is matched verbatim, so the branch depends on the exact
                    // wording from the stored procedure.
                    if (ex.Message.Contains("Log_DTAGetTrackedData: FAILURE - All data that was selected was removed. Increase the MaxNumberOfCopiedDataRows system parameter!"))
                    {
                        logText = string.Format("All data that was selected was removed. Automatically increasing the MaxNumberOfDataRows with value {0} for Log Agent: '{1}', LogAgentValueId: {2}!", _logAgent.BizTalkLogAgent.MaxNumberOfDataRows, _logAgent.Name, _logAgent.LogAgentValueId);
                        LogWarning($@"{audit.CorrelationId} {logText}");
                        auditManager.Save(audit.CreateLog(logText, LogAuditStatus.Failure, LogAuditLevel.Information));
                        // Doubling changes the shared agent object in memory, for example from 500
                        // to 1000. The larger size applies to the following batches, to later runs
                        // and to the retry item, which reads the same object.
                        _logAgent.BizTalkLogAgent.MaxNumberOfDataRows = _logAgent.BizTalkLogAgent.MaxNumberOfDataRows * 2;
                        
                        logText = string.Format("New value for MaxNumberOfDataRows is now {0} for Log Agent: '{1}', LogAgentValueId: {2}", _logAgent.BizTalkLogAgent.MaxNumberOfDataRows, _logAgent.Name, _logAgent.LogAgentValueId);
                        LogInformation($@"{audit.CorrelationId} {logText}");
                        auditManager.Save(audit.CreateLog(logText, LogAuditStatus.Pending, LogAuditLevel.Informational));
                    }
                    else if (ex.Message.Contains("Log_DTAGetTrackedData: FAILURE - Data Parts from BizTalk are missing in BizTalk tracking database for MessageUUID"))
                    {
                        // Log information
                        logText = "Reached missing context/data row(s) wait and try again later";
                        LogInformation($@"{audit.CorrelationId} {logText}");

                        // No copy of message context or parts
                        // Wait for other Tracking Host Service...
                        continueOnMissingParts = true; // For retrys
                        // Break leaves only the data loop. The event phase below still runs in
                        // this run, and the flag makes the next data call continue past the
                        // missing parts.
                        break;
                    }
                    else
                    {
                        // Any other failure is logged and audited, and the loop condition then
                        // decides on another attempt.
                        logText = string.Format("Failed to copy/insert context/body row(s) from BizTalk to Gallerel, Log Agent: '{0}', LogAgentValueId:{1}", _logAgent.Name, _logAgent.LogAgentValueId);
                        LogError($@"{audit.CorrelationId} {logText}", ex);
                        logText = $@"{logText}, Exception: {ex}";
                        auditManager.Save(audit.CreateLog(logText, LogAuditStatus.Failure, LogAuditLevel.Error));
                    }
                }
            } while (stopWatch.Elapsed.TotalSeconds <= 30 && lastData != null && lastData.InsertedRows + buffer >= _logAgent.BizTalkLogAgent.MaxNumberOfDataRows);

            // Restarting gives the event phase its own 30-second window, whatever time the data
            // phase used.
            stopWatch.Restart();

            do
            {
                try
                {
                    // The "millisecond" unit is the normal choice. It falls back to "second" only
                    // in the overflow branch, and only for that one call.
                    lastEvents = eventManager.CopyTrackedEvents(_logAgent.BizTalkLogAgent.MaxNumberOfEvents,
                        "millisecond", // Keep in lowercase so apostrophe is correctly written in SQL
                        (int)_logAgent.LogAgentValueId,
                        lastEvents,
                        audit.CorrelationId);

                    // Save last seen datetime
                    SetLastTrackedEvent();
                }
                catch (System.Exception ex)
                {
                    var errorMessage = "Log_DTACopyTrackedEvents: FAILURE - All data that was selected was removed. Increase the MaxNumberOfEvents system parameter!";

                    if (ex.Message.Contains(errorMessage))
                    {
                        logText = string.Format("All events that was selected was removed. Automatically increase the MaxNumberOfEvents with value {0} for Log Agent: '{1}', LogAgentId: {2}!", _logAgent.BizTalkLogAgent.MaxNumberOfEvents, _logAgent.Name, _logAgent.LogAgentId);
                        LogWarning($@"{audit.CorrelationId} {logText}");
                        auditManager.Save(audit.CreateLog(logText, LogAuditStatus.Failure, LogAuditLevel.Information));
                        // Doubles the shared event batch size, for example from 1000 to 2000.
                        // Later event calls and later runs use the larger value.
                        _logAgent.BizTalkLogAgent.MaxNumberOfEvents = _logAgent.BizTalkLogAgent.MaxNumberOfEvents * 2;

                        logText = string.Format("New value for MaxNumberOfEvents is now {0} for Log Agent: '{1}', LogAgentId: {2}", _logAgent.BizTalkLogAgent.MaxNumberOfEvents, _logAgent.Name, _logAgent.LogAgentId);
                        LogInformation($@"{audit.CorrelationId} {logText}");
                        auditManager.Save(audit.CreateLog(logText, LogAuditStatus.Pending, LogAuditLevel.Informational));
                    }
                    else if (ex.Message.Contains("The datediff function resulted in an overflow."))
                    {
                        // A single retry is made with the coarser unit. The next loop iteration
                        // goes back to "millisecond".
                        logText = "The datediff function for Log_DTACopyTrackedEvents resulted in an overflow, retrying again with 'second' instead of 'millisecond'";
                        LogWarning($@"{audit.CorrelationId} {logText}", ex);

                        try
                        {
                            lastEvents = eventManager.CopyTrackedEvents(_logAgent.BizTalkLogAgent.MaxNumberOfEvents,
                                "second", // Keep in lowercase so apostrophe is correctly written in SQL
                                (int)_logAgent.LogAgentValueId,
                                lastEvents,
                                audit.CorrelationId);

                            // Save last seen datetime
                            SetLastTrackedEvent();
                        }
                        catch (Exception internalException)
                        {
                            logText = "Failure! Can not copy events from BizTalk to Gallerel";
                            LogError($@"{audit.CorrelationId} {logText}", ex);
                            logText = $@"{logText}, Exception: {internalException}";
                            // If the retry also fails, this failure is only audited and logged,
                            // and the loop condition then decides whether to continue.
                            auditManager.Save(audit.CreateLog(logText, LogAuditStatus.Failure, LogAuditLevel.Error));
                        }

                    }
                    else
                    {
                        logText = "Failed to copy/insert Events from BizTalk to Gallerel";
                        LogError($@"{audit.CorrelationId} {logText}", ex);
                        logText = $@"{logText}, Exception: {ex}";
                        auditManager.Save(audit.CreateLog(logText, LogAuditStatus.Failure, LogAuditLevel.Error));
                    }
                }
            } while (stopWatch.Elapsed.TotalSeconds <= 30 && lastEvents != null && _logAgent.BizTalkLogAgent.MaxNumberOfEvents == lastEvents.InsertedEvents);
        }

        /// <summary>
        /// Events and data share one cached record per agent value id. Each setter reads it, or
        /// creates a new one, and changes only its own fields, so the other phase's timestamps are
        /// kept. If LastCreated is empty, the record is still written back, which renews its
        /// one-year expiry.
        /// </summary>
        private void SetLastTrackedEvent()
        {
            var key =
                $@"LastDateTimeForTracked_BizTalk_{_logAgent.LogAgentValueId}";

            // Get last tracked...
            var lastTracked = _cache.Get<LastDateTimeForTracked>(key);

            if (lastTracked == null)
            {
                lastTracked = new LastDateTimeForTracked {LogAgentValueId = _logAgent.LogAgentValueId};
            }

            // Update
            if (lastEvents.LastCreated.HasValue)
            {
                lastTracked.LastDateTimeUtcForTrackedEvent = lastEvents.LastCreated;
                lastTracked.LastServiceInstanceSequenceNoEvent = lastEvents.LastServiceInstanceSequenceNo;
            }

            _cache.Add(key, lastTracked, TimeSpan.FromDays(365)); // One year
        }

        /// <summary>
        /// Called right after a successful CopyTrackedData. It reads lastData, and it changes only
        /// the data timestamp, leaving the event fields on the shared record as they were.
        /// </summary>
        private void SetLastTrackedData()
        {
            var key =
                $@"LastDateTimeForTracked_BizTalk_{_logAgent.LogAgentValueId}";

            // Get last tracked...
            var lastTracked = _cache.Get<LastDateTimeForTracked>(key);

            if (lastTracked == null)
            {
                lastTracked = new LastDateTimeForTracked {LogAgentValueId = _logAgent.LogAgentValueId};
            }

            // Update
            if (lastData.LastLogDateTime.HasValue)
            {
                lastTracked.LastDateTimeUtcForTrackedData = lastData.LastLogDateTime;
            }

            _cache.Add(key, lastTracked, TimeSpan.FromDays(365)); // One year
        }
    }
}
