/*
 * Runs the periodic sync for one monitoring agent, identified by the id and name given at
 * construction. Each pass calls SourceSyncer, then either stops this work item when the syncer
 * reports the agent as deleted or adopts the syncer's polling interval. Slow passes and failures
 * are recorded in the audit store. The coordinator also calls SyncPollingInterval, so the interval
 * in effect is whichever of the two set it last.
 */
using System;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Common.Time;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Utils.Helpers;
using VALRITO.Libraries.Service.Contracts;
using log4net;
using VALRITO.Libraries.Model.Log;

namespace Gallerel.Service.MonitoringService.WorkItems
{
    public class SourceSynchronizerWorkerItem : CoreServiceWorkItem
    {
        private static readonly ILog _log = LogManager.GetLogger("SourceSynchronizerWorkerItem");
        private readonly SourceSyncer _sourceSyncer;
        private readonly IServiceSettings _settings;
        private readonly int _id;
        private readonly string _name;

        internal SourceSynchronizerWorkerItem(double interval, string currentUser, ref IServiceSettings settings, int monitorAgentId, string monitorAgentName)
            : base(interval, currentUser, ref settings)
        {
            _name = monitorAgentName;
            _id = monitorAgentId;
            WorkItemName = $"SourceSynchronizerWorkerItem({_id})";
            _settings = settings;
            // The syncer is built with the same starting interval, settings and agent id as this
            // work item.
            _sourceSyncer = new SourceSyncer(interval, currentUser, ref settings, _id);
        }

        /// <summary>
        /// Reentry guard, set for a pass and cleared in finally so a tick during a running pass
        /// returns at once.
        /// </summary>
        bool running = false;

        protected override void Run()
        {
            if (!IsSerialKeyValid) return;

            if (running) return;

            running = true;

            var correlationId = SequentialGuid.NewSequentialGuid();
            var helper = new LogAuditHelper("Monitoring Service", "Source Synchronizer Worker")
            {
                CorrelationId = correlationId
            };

            try
            {
                helper.ResetTimer();
                helper.StartTimer();
                var message = $"Start {SynchronizingNameId()}";
                LogInformation(message);

                bool stopWorker;
                // Sync sets stopWorker and can replace helper through the ref parameter; the audit
                // entries that follow use whichever helper it leaves.
                _sourceSyncer.Sync(out stopWorker, ref helper);

                if (stopWorker)
                {
                    message = $"Stopping worker for {SynchronizingNameId()}, the Monitor Agent is marked as deleted";
                    auditManager.Save(helper.CreateLog(message, LogAuditStatus.Information, LogAuditLevel.Information));
                    LogInformation(message);
                    Stop();
                }
                else
                {
                    SyncPollingInterval(_sourceSyncer.sourcePollingInterval);
                }


                // Here message holds the stop text after a stop and the start text otherwise. Only
                // a pass longer than 30000 milliseconds is saved, and it is saved as a warning.
                var log = helper.CreateLog(message, LogAuditStatus.OK, LogAuditLevel.Information);

                if (log.Duration > 30000)
                {
                    log.Operation = $"The operation is lengthy {SynchronizingNameId()} (>30 seconds)";
                    log.LogAuditLevel = LogAuditLevel.Warning;
                    auditManager.Save(log);
                }

                message = $"Completed {SynchronizingNameId()}, Duration: {TimeSpans.ToReadableString(TimeSpan.FromMilliseconds(log.Duration))}";
                LogInformation(message);

            }
            catch (Exception ex)
            {
                var message = $"There is a problem {SynchronizingNameId()}, Message: {ex.Message}";
                _log.Error(message, ex);
                auditManager.Save(helper.CreateLog($"{message}. Please review the diagnostics file for details", LogAuditStatus.Failed, LogAuditLevel.Error));
            }
            finally
            {
                running = false;
            }
        }

        private string SynchronizingNameId()
        {
            return $"synchronizing Monitoring Agent '{_name}' with id {_id}";
        }

        /// <summary>
        /// Applies the floor of 5 and calls UpdateInterval only when the result differs from the
        /// current Interval. For example, 3 becomes 5, and if Interval is already 5, nothing is
        /// updated.
        /// </summary>
        public void SyncPollingInterval(double interval)
        {
            interval = SourceCoordinatorWorkerItem.CheckAndGetMinPollingInterval(interval);

            if (Interval != interval) UpdateInterval(interval);
        }
    }
}
