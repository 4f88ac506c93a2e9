/*
 * Keeps one synchronizer work item running for each active monitoring agent. On each pass, Run
 * checks the serial key and then matches its dictionary against the agents the manager reports as
 * active. It stops and drops synchronizers whose agents are gone, starts and registers new ones
 * with the work item controller, and pushes the current polling interval to existing ones. An
 * error for one agent is logged and audited without ending the pass; an error elsewhere ends the
 * pass and is logged the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Common.ProductSecurity;
using VALRITO.Libraries.Common.Time;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Models.Generic.ProductSecurity;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using LazyCache;

namespace Gallerel.Service.MonitoringService.WorkItems
{
    internal class SourceCoordinatorWorkerItem : CoreServiceWorkItem
    {
        private readonly MonitorAgentManager _sourceManager;
        /// <summary>
        /// Keyed by monitor agent id. An entry exists from the moment its synchronizer is created
        /// until a pass finds that id no longer among the active agents.
        /// </summary>
        public Dictionary<int, SourceSynchronizerWorkerItem> _sourceSynchronizerWorkerItems;
        private IServiceSettings _settings;
        /// <summary>
        /// Customer name and product key are read through this cache, so the system parameter store
        /// is queried again only after an entry expires.
        /// </summary>
        private readonly IAppCache _cache = null;

        internal SourceCoordinatorWorkerItem(double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            WorkItemName = "SourceCoordinatorWorkerItem";
            _sourceManager = new MonitorAgentManager(settings.ConnectionString, currentUser);
            _settings = settings;
            _sourceSynchronizerWorkerItems = new Dictionary<int, SourceSynchronizerWorkerItem>();
            _cache = new CachingService(CacheManager.Instance.GetCache(settings.ConnectionString));
        }

        bool running = false;

        protected override void Run()
        {
            if (running) return;

            running = true;

            LogAuditHelper helper = null;
            var logUserInformation = string.Empty;

            try
            {
                helper = new LogAuditHelper("Monitoring Service", "Source Coordinator Worker")
                {
                    CorrelationId = SequentialGuid.NewSequentialGuid()
                };

                helper.StartTimer();

                // Each value is cached with an absolute expiry 15 minutes from when it was added,
                // so a changed customer name or product key can take up to that long to be seen
                // here.
                var customerName = _cache.GetOrAdd(SystemParameterKeys.CustomerName, () => systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value, DateTimeOffset.Now.AddMinutes(15));
                var productKey = _cache.GetOrAdd(SystemParameterKeys.ProductKey, () => systemParameterManager.GetByKey(SystemParameterKeys.ProductKey).Value, DateTimeOffset.Now.AddMinutes(15));
                var key = SerialKeyVerification.VerifyKey(ProductCategory.EntireSuite, customerName, productKey);

                // The key is accepted if it is valid for either the entire suite or the core
                // product category. If it is valid for neither, the pass ends without touching any
                // synchronizer.
                if (!key.IsValid) key = SerialKeyVerification.VerifyKey(ProductCategory.GallerelCore, customerName, productKey);

                if (key.IsValid)
                {
                    //Get the sources
                    var sources = _sourceManager.GetAllActive();

                    //Remove threads of any deleted sources
                    foreach (var sourceId in _sourceSynchronizerWorkerItems.Where(f => !sources.Any(s => s.MonitorAgentId == f.Key)).Select(f => f.Key).ToList())
                    {
                        // The synchronizer is stopped before its entry is removed; this method
                        // does not tell the controller.
                        _sourceSynchronizerWorkerItems[sourceId].Stop();
                        // The keys were copied with ToList before this loop, because removing from
                        // a dictionary while enumerating it would throw.
                        _sourceSynchronizerWorkerItems.Remove(sourceId);
                    }

                    //Add sources
                    foreach (var source in sources)
                    {
                        // MonitorAgentId.Value throws on a null id. That error, like any other for
                        // a single agent, is caught below so the remaining agents are still
                        // handled.
                        try
                        {
                            //Sync poll interval
                            if (source.PollingInterval < 30)
                            {
                                // The raised value is written only to the loaded agent object, so
                                // the warning repeats on every pass for as long as GetAllActive
                                // returns a value below 30. For example, 12 becomes 30 before
                                // conversion.
                                logUserInformation = $"SourceCoordinatorWorkerItem: Polling interval is below the recommended value. The system changed the value from '{source.PollingInterval} sec' to '30 sec'";
                                source.PollingInterval = 30;

                                var log = helper.CreateLog(logUserInformation, LogAuditStatus.OK, LogAuditLevel.Warning);
                                auditManager.Save(log);
                            }

                            //Start or sync sources worker
                            if (!_sourceSynchronizerWorkerItems.ContainsKey(source.MonitorAgentId.Value))
                            {
                                // Values under 30 were already raised, so the minimum of 5 applied
                                // here never changes the seconds value on this path. The result is
                                // converted to milliseconds for the work item interval.
                                var synchronizer = new SourceSynchronizerWorkerItem(
                                    TimeHelper.SecondsToMilliseconds(CheckAndGetMinPollingInterval(source.PollingInterval)),
                                    CurrentUser, ref _settings, source.MonitorAgentId.Value, source.Name);

                                // The entry is added before AddWorkItem and Start. If either of
                                // those throws, the id stays in the dictionary, and later passes
                                // take the SyncPollingInterval branch instead of retrying the
                                // start.
                                _sourceSynchronizerWorkerItems.Add(source.MonitorAgentId.Value, synchronizer);

                                workItemController.AddWorkItem(synchronizer);
                                synchronizer.Start();
                            }
                            else
                            {
                                _sourceSynchronizerWorkerItems[source.MonitorAgentId.Value].SyncPollingInterval(TimeHelper.SecondsToMilliseconds(CheckAndGetMinPollingInterval(source.PollingInterval)));
                            }
                        }
                        catch (Exception ex)
                        {
                            var message = $"SourceCoordinatorWorkerItem: There is a problem managing the source thread {source.Name} (id: {source.MonitorAgentId}). {ex.Message}";
                            var log = helper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Error);
                            var completeMessage = $"{message} Duration: {TimeSpans.ToReadableString(TimeSpan.FromMilliseconds(log.Duration))}";
                            LogError(completeMessage, ex);
                            auditManager.Save(log);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logUserInformation = "SourceCoordinatorWorkerItem: There is a problem managing the source threads. " + ex.Message;
                var completeMessage = logUserInformation;

                // helper is null only if building it threw. In that case the error goes to the log
                // file with no audit entry.
                if (helper != null)
                {
                    var log = helper.CreateLog(logUserInformation, LogAuditStatus.Failed, LogAuditLevel.Error);
                    completeMessage = $"{logUserInformation} Duration: {TimeSpans.ToReadableString(TimeSpan.FromMilliseconds(log.Duration))}";
                    auditManager.Save(log);
                }

                LogError(completeMessage, ex);
            }
            finally
            {
                running = false;
            }
        }

        /// <summary>
        /// Raises values below the minimum to the minimum; for example, 3 with min 10 gives 10.
        /// </summary>
        internal static double CheckAndGetMinPollingInterval(double pollingInterval, int min = 5)
        {
            // The comparison is strict, so a value equal to the minimum comes back unchanged: 5
            // stays 5, and 4.5 becomes 5.
            if (pollingInterval < min)
            {
                return min;
            }

            return pollingInterval;
        }
    }
}
