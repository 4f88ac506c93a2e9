/*
 * Starts BizTalk log collection for a service host. The constructor wraps a cache for this
 * connection string and launches StartBizTalkLogging on a background task. That method picks the
 * active log agents that also have an active BizTalk agent. If any agent qualifies, it makes sure
 * two default message types exist. For each agent it registers three work items with the inherited
 * controller, and it waits for the endpoint sync to finish once before it adds that agent's copy
 * items. Stop halts every item registered with that same controller.
 */
using System.Linq;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Common.Time;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.Core;
using VALRITO.Libraries.CoreServices;
using Gallerel.Service.LoggingService.BizTalk.WorkItems;
using LazyCache;
using System.Threading.Tasks;
using VALRITO.Libraries.Service.WorkItems.Base;

namespace Gallerel.Service.LoggingService.BizTalk
{
    public class Core : CoreServiceWorkItemController
    {
        /// <summary>
        /// Used only for the retention-day system parameters in CreateBizTalkDefaultMessageTypes,
        /// where each lookup is cached for five minutes from the time it is read.
        /// </summary>
        private readonly IAppCache _cache;
        /// <summary>
        /// The constructor returns without waiting for agent setup, because StartBizTalkLogging
        /// runs on a separate task. Any failure there is caught and logged inside that method, not
        /// raised to the caller.
        /// </summary>
        public Core(ref IServiceSettings settings) : base(typeof(Core), ref settings)
        {
            _settings = settings;

            // Cache
            var cache = CacheManager.Instance.GetCache(settings.ConnectionString);
            _cache = new CachingService(cache);

            //Start the BizTalk Log agents
            Task.Factory.StartNew(StartBizTalkLogging);
        }

        public void StartBizTalkLogging()
        {
            // Any exception, including the ArgumentException from an unparsable retention
            // parameter, ends setup at that point. Agents later in the list get no work items, and
            // StartAll is never reached.
            try
            {
                // For start up logging
                var correlationId = SequentialGuid.NewSequentialGuid();

                // If any matching BizTalk LogAgent is not active do nothing
                var logAgents =
                    new LogAgentManager(_settings.ConnectionString, _currentUser).GetAllActive()
                        .Where(la => la.BizTalkLogAgent != null && la.BizTalkLogAgent.IsActive)
                        .ToList();

                // Default message types are created once per start, and only when at least one
                // agent qualifies. They are in place before any copy item is added.
                if (logAgents.Count > 0)
                {
                    // First start, create BizTalkDefaultMessageTypes
                    CreateBizTalkDefaultMessageTypes(correlationId);
                }

                // The same logAgent instance is handed to all three work items. A change one item
                // makes to its settings, such as a doubled batch size, is therefore seen by the
                // others.
                foreach (var logAgent in logAgents)
                {
                    // Sync end points
                    var syncEndPointsWithBizTalkWorkItem = new SyncEndPointsWithBizTalkWorkItem(
                        TimeHelper.SecondsToMilliseconds(CheckAndGetMinPollingInterval(logAgent.BizTalkLogAgent.SyncEndPointsPollingInterval)), _currentUser,
                        logAgent, ref _settings);

                    // The interval is the configured seconds clamped to at least 5 and then
                    // converted. For example, a configured 2 becomes 5 seconds before conversion.
                    workItemController.AddWorkItem(syncEndPointsWithBizTalkWorkItem);

                    // Wait for this worker item to be completed
                    syncEndPointsWithBizTalkWorkItem.Start(true);
                    // Start(true) and then WaitOne with no timeout block this setup task until the
                    // first sync run signals CompletedRun. Only after that are the copy items for
                    // this agent added, and only then does setup move on to the next agent.
                    syncEndPointsWithBizTalkWorkItem.CompletedRun.WaitOne();

                    // Data work item
                    var copyTrackedEventsAndDataWorkItem = new CopyTrackedEventsAndDataWorkItem(
                        TimeHelper.SecondsToMilliseconds(CheckAndGetMinPollingInterval(logAgent.BizTalkLogAgent.CopyTrackedEventsAndDataPollingInterval)), _currentUser,
                        logAgent, ref _settings);

                    // Its interval comes from CopyTrackedEventsAndDataPollingInterval and gets the
                    // same 5-second minimum.
                    workItemController.AddWorkItem(copyTrackedEventsAndDataWorkItem, true);

                    // Data work item
                    var copyTrackedDataRetryWorkItem = new CopyTrackedDataRetryWorkItem(600000, _currentUser,
                        logAgent, ref _settings);

                    // The retry item uses a fixed interval of 600000 ms, which is ten minutes.
                    // This value is not read from agent settings and is not clamped.
                    workItemController.AddWorkItem(copyTrackedDataRetryWorkItem);
                }

                // Runs after the loop even when the agent list is empty, in which case no BizTalk
                // items have been added.
                workItemController.StartAll();
            }
            catch (System.Exception ex)
            {
                LogError(@"There is a problem running the BizTalk Server Worker items", ex);
            }
        }

        /// <summary>
        /// Reads three retention-day parameters through the cache. Each must be present and parse
        /// as an int, otherwise an ArgumentException is thrown before any message type is created.
        /// Both default message types then get the same three values and the startup correlation
        /// id.
        /// </summary>
        private void CreateBizTalkDefaultMessageTypes(System.Guid correlationId)
        {
            // Create some default BizTalk messagetypes
            var messageTypesDal = new MessageTypes(_settings.ConnectionString, _currentUser);

            // Get days to keep default message events
            var daysToKeepMessageEventsDefault = _cache.GetOrAdd(SystemParameterKeys.DaysToKeepMessageEventsDefault,
                () => systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMessageEventsDefault),
                System.DateTimeOffset.Now.AddMinutes(5));

            //If daysToKeepMessageEventsDefault is not a valid int a ArgumentException exception will be raised
            if (daysToKeepMessageEventsDefault == null || !int.TryParse(daysToKeepMessageEventsDefault.Value, out int
                    daysToKeepMessageEvents))
            {
                throw new System.ArgumentException(
                    "Gallerel Logging Service: DaysToKeepMessageEventsDefault value is not of a valid integer data type.");
            }

            // Get days to keep default message data
            var daysToKeepMessageDataDefault = _cache.GetOrAdd(SystemParameterKeys.DaysToKeepMessageDataDefault,
                () => systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMessageDataDefault),
                System.DateTimeOffset.Now.AddMinutes(5));

            //If daysToKeepMessageDataDefault is not a valid int a ArgumentException exception will be raised
            if (daysToKeepMessageDataDefault == null ||
                !int.TryParse(daysToKeepMessageDataDefault.Value, out int daysToKeepMessageData))
            {
                throw new System.ArgumentException(
                    "Gallerel Logging Service: DaysToKeepMessageDataDefault value is not of a valid integer data type.");
            }

            // Get days to keep default message context
            var daysToKeepMessageContextDefault = _cache.GetOrAdd(SystemParameterKeys.DaysToKeepMessageContextDefault,
                () => systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMessageContextDefault),
                System.DateTimeOffset.Now.AddMinutes(5));

            //If daysToKeepMessageContextDefault is not a valid int a ArgumentException exception will be raised
            if (daysToKeepMessageContextDefault == null ||
                !int.TryParse(daysToKeepMessageContextDefault.Value, out int daysToKeepMessageContext))
            {
                throw new System.ArgumentException(
                    "Gallerel Logging Service: daysToKeepMessageContextDefault value is not of a valid integer data type.");
            }

            messageTypesDal.CreateIfNotExists("Unparsed Interchange", daysToKeepMessageEvents, daysToKeepMessageData, daysToKeepMessageContext,
                correlationId);
            messageTypesDal.CreateIfNotExists("Serialized Interchange", daysToKeepMessageEvents, daysToKeepMessageData, daysToKeepMessageContext,
                correlationId);
        }

        /// <summary>
        /// Stops every item registered with the inherited controller, including the ones added in
        /// StartBizTalkLogging.
        /// </summary>
        public void Stop()
        {
            workItemController.StopAll();
        }

        /// <summary>
        ///     Set interval to 5 seconds if it is below 5 seconds
        /// </summary>
        /// <param name="pollingInterval"></param>
        /// <returns></returns>
        internal static double CheckAndGetMinPollingInterval(double pollingInterval)
        {
            // Examples: 3 returns 5, 5 returns 5 and 12.5 returns 12.5. Zero and negative values
            // also return 5.
            return pollingInterval < 5 ? 5 : pollingInterval;
        }
    }
}
