using VALRITO.Libraries.Api;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Model.Core;
using VALRITO.Libraries.Service;
using VALRITO.Libraries.Service.Core;
using IM.Service.MonitoringService.Models;
using IM.Service.MonitoringService.WorkItems;
using System;
using System.Configuration;
using System.Diagnostics;

namespace IM.Service.MonitoringService
{
    public class Core : CoreServiceWorkItemController
    {
        private int _checkForChangesInterval = 30000; // 30 seconds
        private int _checkForPluginChangesInterval = 120000; // Ask plugin for changes every 120 second (2 min.)
        private int _checkForSourceConfigurationBackupInterval = 14400000; // Every 4 hour

        /// <summary>
        /// CoreService.
        /// </summary>
        /// <param name="settings">Settings needed by the service.</param>
        public Core(ref VALRITO.Libraries.Service.Contracts.IServiceSettings settings)
            : base(typeof(Core), ref settings)
        {
            try
            {
                LogDebug("Init");

                double cleanUpTimerInterval;

                // Fetch Settings for this service
                GetIntervals(out cleanUpTimerInterval);

                // Setup Api
                var productArtifacts = this.systemParameterManager.GetByKey(VALRITO.Libraries.Core.SystemParameterKeys.ProductArtifactsPath);

                var artifact = VALRITO.Libraries.Models.Generic.Artifacts.Extentions.ArtifactExtention.GetArtifactFromJsonString(productArtifacts.Value, ArtifactTypes.MonitoringService);
                artifact.Uri = this.GetEndPointAddressByName("MonitoringServiceEndPoint");

                // The API connection is built from the stored artifact with its address replaced
                // by this service's endpoint, so the URI comes from configuration rather than the
                // stored value.
                _apiConnection = new ApiConnection(artifact);
                // A new key is generated on every start; it is written back into the artifact and
                // saved below so other parts reading the product artifacts use the current key.
                _apiConnection.GenerateNewXApiKey();

                artifact.XApiKey = _apiConnection.XApiKey;

                productArtifacts.Value = VALRITO.Libraries.Models.Generic.Artifacts.Extentions.ArtifactExtention.SetArtifactToJsonString(productArtifacts.Value, artifact);
                // The save must happen before the web host starts, otherwise clients could read an
                // outdated key while the API already accepts requests.
                this.systemParameterManager.Save(productArtifacts, SequentialGuid.NewSequentialGuid());

                // The returned coordinator's synchronizer list is passed by reference to the API,
                // so the API works on the same list the worker threads use.
                var sotcoordinatorWorkItem = StartWorkerThreads(cleanUpTimerInterval, true);

                // Setup local service instance ServiceApi and WebServiceHost
                var serviceApi = new ServiceApi(_version, ref _apiConnection, _currentUser, ref _settings, this, ref sotcoordinatorWorkItem._sourceSynchronizerWorkerItems);
                this.StartWebServiceHost(typeof(ServiceApi), serviceApi);
            }
            catch (ConfigurationErrorsException cex)
            {
                LogError("Error in constructor ConfigurationErrorsException", cex);
                // Rethrowing with "throw cex" resets the stack trace; the original trace is only
                // in the logged exception.
                throw cex;
            }
            catch (System.Exception ex)
            {
                // Tries to write to eventlog
                LogError("Error in constructor Exception", ex);
                // The event log entry is written in addition to the log4net entry; if writing it
                // throws, that exception replaces the original one.
                var eventlog = new EventLog() { Source = _settings.ServiceName };
                eventlog.WriteEntry(ex.ToString(), EventLogEntryType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Order matters here: plugins must be synced before the source coordinator starts, because
        /// sources depend on the loaded alarm plugins.
        /// </summary>
        internal SourceCoordinatorWorkerItem StartWorkerThreads(double cleanUpTimerInterval, bool firstStart)
        {
            // Wait for the AlarmPluginChecker to handle changes in Alarm Plugins.
            var pluginCheckerWorkerItem = new PluginCheckerWorkerItem(_checkForPluginChangesInterval, _currentUser, ref _settings);
            workItemController.AddWorkItem(pluginCheckerWorkerItem);
            pluginCheckerWorkerItem.Start(true); // Run now

            #region When the service boots for the first time, wait for AlarmPlugins to sync.

            // Based on the CompletedRun AutoResetEvent that will be set when the AlarmPluginChecker has checked for Alarm Plugin changes.
            pluginCheckerWorkerItem.CompletedRun.WaitOne();

            #endregion

            ((ExtendedServiceSettings)this._settings).MessageDataMapPlugins.Clear();

            // Wait for the SourceCoordinator to Sync any changes... That is always after any Alarm Plugin changes have been detected.
            var sotcoordinatorWorkItem = new SourceCoordinatorWorkerItem(_checkForChangesInterval, _currentUser, ref _settings);
            workItemController.AddWorkItem(sotcoordinatorWorkItem, true);

            // Wait for the AlarmRecurrencechecker to invoke Alarm Plugin and send alarms
            var alarmRecurrenceWorkItem = new AlarmRecurrenceWorkItem(5000, _currentUser, ref _settings); // Every five seconds
            workItemController.AddWorkItem(alarmRecurrenceWorkItem, true);

            var databaseCleanupWorkItem = new DatabaseCleanupWorkItem(cleanUpTimerInterval, _currentUser, ref _settings);
            workItemController.AddWorkItem(databaseCleanupWorkItem, true);

            var sourceConfigurationBackupWorkItem = new SourceConfigurationBackupWorkItem(_checkForSourceConfigurationBackupInterval, _currentUser, ref _settings);
            workItemController.AddWorkItem(sourceConfigurationBackupWorkItem);

            var autoHealingWorkerItem = new AutoHealingWorkerItem(10000, _currentUser, ref _settings, ref sotcoordinatorWorkItem._sourceSynchronizerWorkerItems); // Every ten seconds
            workItemController.AddWorkItem(autoHealingWorkerItem, true);

            // Start all threads in the workItemHolder
            workItemController.StartAll();

            // Make Settings for the API to have the latest, starts the SystemCheckWorker that communicates with the API.
            ((ExtendedServiceSettings)_settings).WorkItemController = workItemController;

            return sotcoordinatorWorkItem;
        }

        /// <summary>
        /// Stop me.
        /// </summary>
        public void Stop()
        {
            // Closing the host first stops new API calls before the worker threads are stopped.
            if (_webServiceHost != null)
            {
                _webServiceHost.Close();
                _webServiceHost = null;
            }
            
            // Stop all threads in workItemHolder
            workItemController.StopAll();
        }

        /// <summary>
        /// Get the intervals.
        /// </summary>
        /// <param name="cleanUpTimerInterval">cleanup old monitor events per x interval.</param>
        /// <exception cref="ArgumentException">Delete old monitor events timer interval value is not a valid parameter.</exception>
        internal void GetIntervals(out double cleanUpTimerInterval)
        {
            var cleanUpTimerIntervalParameter = this.systemParameterManager.GetByKey(VALRITO.Libraries.Core.SystemParameterKeys.CleanUpTimerInterval);
            // A missing parameter and a value that does not parse as a double are both rejected,
            // so startup fails instead of running cleanup with no interval.
            if (cleanUpTimerIntervalParameter == null || !double.TryParse(cleanUpTimerIntervalParameter.Value, out cleanUpTimerInterval))
            {
                throw new ArgumentException("Delete old monitor events timer interval value is not a valid double. Value='" + cleanUpTimerIntervalParameter?.Value + "'");
            }
        }
    }
}
