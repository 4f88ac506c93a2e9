/*
 * Runs the notifier on each timer tick of the work item and wraps every pass in timing, file
 * logging and audit records. Run checks the serial key and a reentry flag, then hands an audit
 * helper with a new correlation id to Notifier.Run. Only slow passes and failures are written to
 * the audit store.
 */
using System;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Utils.Helpers;
using VALRITO.Libraries.Common.Time;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Service.Contracts;
using log4net;

namespace Gallerel.Service.MonitoringService.WorkItems
{
    public class NotifierWorkerItem : CoreServiceWorkItem
    {
        private static readonly ILog _log = LogManager.GetLogger("NotifierWorkerItem");
        private readonly Notifier _notifier;
        private readonly IServiceSettings _settings;

        internal NotifierWorkerItem(double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            WorkItemName = "NotifierWorkerItem";
            _settings = settings;
            // The notifier gets the same user and settings reference that the base work item
            // received.
            _notifier = new Notifier(currentUser, ref settings);
        }

        /// <summary>
        /// The flag is set for the length of Run and cleared in finally. A tick that arrives while
        /// a pass is still running returns at once, and an exception cannot leave the flag set.
        /// </summary>
        private bool isRunning = false;

        protected override void Run()
        {
            if (!IsSerialKeyValid) return;

            if (isRunning) return;

            isRunning = true;

            var correlationId = SequentialGuid.NewSequentialGuid();
            var helper = new LogAuditHelper("Monitoring Service", "Notifier Worker")
            {
                CorrelationId = correlationId
            };

            try
            {
                helper.ResetTimer();
                helper.StartTimer();
                var message = $"Start {SynchronizingNameId()}";
                LogInformation(message);

                _notifier.Run(helper);

                var log = helper.CreateLog(message, LogAuditStatus.OK, LogAuditLevel.Information);

                // Duration is in milliseconds, as the later FromMilliseconds call reads it. A pass
                // of 45000 is saved as a warning, while a pass of 20000 leaves no audit entry and
                // is only written to the log.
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
                isRunning = false;
            }
        }

        private string SynchronizingNameId()
        {
            return $"Notifier";
        }
    }
}
