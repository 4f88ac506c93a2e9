/*
 * A timed work item that, on each run, asks EndPointManager to sync BizTalk endpoints for one log
 * agent. It passes the agent's SyncEndPointsTracking setting and its LogAgentId. Core starts it
 * and blocks on its first completed run before adding that agent's copy items. A new manager is
 * created on every run.
 */
using VALRITO.Libraries.Core;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.WorkItems.Base;

namespace Gallerel.Service.LoggingService.BizTalk.WorkItems
{
    internal class SyncEndPointsWithBizTalkWorkItem : WorkItem
    {
        private readonly LogAgent _logAgent;
        private readonly IServiceSettings _settings;

        internal SyncEndPointsWithBizTalkWorkItem(double interval, string currentUser, LogAgent logAgent,
            ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            WorkItemName = $@"SyncEndPointsWithBizTalkWorkItem({logAgent.LogAgentValueId})";
            _settings = settings;
            _logAgent = logAgent;
        }

        protected override void Run()
        {
            var endPointManager = new EndPointManager(_settings.ConnectionString, CurrentUser);
            endPointManager.SyncEndPointsWithBizTalk(_logAgent.BizTalkLogAgent.SyncEndPointsTracking,
                _logAgent.LogAgentId.Value);
        }
    }
}
