/*
 * Copies late-arriving tracked data from BizTalk for one log agent, on a ten-minute timer set by
 * Core. Each run calls RetryCopyTrackedData in batches of the agent's MaxNumberOfDataRows. It
 * passes back the previous result so that each call carries on from where the last one stopped,
 * and it keeps going until a call inserts no rows. That result is kept in a field, so the next run
 * resumes from it. Progress goes to the information log, and failures are also saved as error
 * audit entries.
 */
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Model;
using VALRITO.Libraries.Model.BizTalkLogAgent;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using LazyCache;
using System;

namespace Gallerel.Service.LoggingService.BizTalk.WorkItems
{
    internal class CopyTrackedDataRetryWorkItem : CoreServiceWorkItem
    {
        private readonly MessageDataManager messageDataManager;
        /// <summary>
        /// Null before the first call. After that it holds the last batch result, which is passed
        /// back as the resume point for the next call, including across runs.
        /// </summary>
        private DTACopyTrackedData _lastTrackedData;
        private readonly LogAgent _logAgent;
        private readonly IServiceSettings _settings;
        /// <summary>
        /// Always true, so every retry call asks the manager to continue past missing message
        /// parts.
        /// </summary>
        private readonly bool _continueOnMissingParts = true;

        internal CopyTrackedDataRetryWorkItem(double interval, string currentUser, LogAgent logAgent,
            ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            // Including the agent value id keeps the names of these items distinct when several
            // agents are running.
            WorkItemName = $@"CopyTrackedDataRetryWorkItem({logAgent.LogAgentValueId})";

            _settings = settings;
            _logAgent = logAgent;
            messageDataManager = new MessageDataManager(settings.ConnectionString, currentUser);
        }

        protected override void Run()
        {
            // Create audit entry and correlation id for the run
            string logText;

            var audit = new LogAuditHelper("Logging Service - BizTalk", "Copy tracked data retry worker")
            {
                CorrelationId = SequentialGuid.NewSequentialGuid()
            };

            audit.StartTimer();

            try
            {
                logText = string.Format("Starting a retry run to get the possibly late tracked data that was inserted at a late time in BizTalk. Log Agent Value Id: {0}", _logAgent.LogAgentValueId);
                LogInformation($@"{audit.CorrelationId} {logText}");

                // At least one batch is attempted per run. A batch that inserts zero rows is still
                // logged, and then the loop ends.
                do
                {
                    _lastTrackedData = this.messageDataManager.RetryCopyTrackedData(
                            _logAgent.BizTalkLogAgent.MaxNumberOfDataRows,
                            (int)_logAgent.LogAgentValueId, this._lastTrackedData,
                            this._continueOnMissingParts, audit.CorrelationId);

                    logText = string.Format("Found {0} late rows of tracked data to copy from BizTalk in the retry run", _lastTrackedData.InsertedRows);
                    LogInformation($@"{audit.CorrelationId} {logText}");
                } while (this._lastTrackedData.InsertedRows > 0);

            }
            catch (System.Exception ex)
            {
                logText =  string.Format("There is a problem to run the retry to copy possibly late data from BizTalk to Gallerel. Log Agent Value Id: {0}", _logAgent.LogAgentValueId);
                LogError($@"{audit.CorrelationId} {logText}", ex);
                logText = $@"{logText}, Exception: {ex}";
                // Only failed runs write an audit entry. Successful runs leave only information
                // log lines.
                auditManager.Save(audit.CreateLog(logText, LogAuditStatus.Failure, LogAuditLevel.Error));
            }
        }
    }
}
