/*
 * Starts the logging service. The constructor reads two timer intervals from cached system
 * parameters and puts a freshly generated API key into the stored artifacts parameter. It then
 * registers and starts the timer-driven work items and finally hosts the service API.
 * StartWorkerThreads runs the database-creation item and the plugin checker to completion before
 * it builds the processing items, so the shared plugin bag is filled before those items receive
 * it. Stop closes the web host and stops the work items through the controller.
 */
using VALRITO.Libraries.Api;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Model.Config;
using log4net;
using Microsoft.Data.SqlClient;
using Gallerel.Service.LoggingService.Models;
using Gallerel.Service.LoggingService.WorkItems;
using System.Collections.Concurrent;
using System.Configuration;
using System.Diagnostics;
using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Common.Products.Core;
using VALRITO.Libraries.Common.Time;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Models.Generic.Artifacts.Extensions;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.Core;
using VALRITO.Libraries.Service.WorkItems;
using VALRITO.Libraries.Service.WorkItems.Base;
using LazyCache;
using System;
using System.Runtime.Caching;

namespace Gallerel.Service.LoggingService
{
    public class Core : CoreServiceWorkItemController
    {
        private static readonly ILog _log = LogManager.GetLogger("Core");
        private readonly IAppCache _cache;
        /// <summary>
        /// Passed by ref to the ServiceApi and to the plugin checker and processing work items.
        /// StartWorkerThreads clears it on every call, and the plugin checker refills it.
        /// </summary>
        private ConcurrentBag<ProcessingPlugin> _processingPlugins = new ConcurrentBag<ProcessingPlugin>();
        /// <summary>
        /// Treated as seconds and passed through TimeHelper.SecondsToMilliseconds before it reaches
        /// the database-creation item.
        /// </summary>
        private readonly int _createLogDatabaseTimerInterval = 1800;
        /// <summary>
        /// Unlike the field above, this is passed to the plugin checker without any conversion.
        /// </summary>
        private readonly int _checkForChangesInterval = 60000;

        public Core(ref IServiceSettings settings) : base(typeof(Core), ref settings)
        {
            try
            {
                _log.Info("Creating a new instance of Core");

                // A new sequential GUID is made per construction and is used only as the user id
                // recorded when the artifacts parameter is saved.
                var _authenticatedUserId = SequentialGuid.NewSequentialGuid();

                // The cache is obtained from CacheManager by connection string, and each GetOrAdd
                // below sets its own absolute expiry.
                _cache = new CachingService(CacheManager.Instance.GetCache(settings.ConnectionString));

                // The intervals are read first, so a missing or unparsable parameter aborts
                // construction before any API key is generated or saved.
                GetIntervals(
                    out var cleanUpTimerInterval,
                    out var messageProcessingTimerInterval);

                // Register API-endpoint
                SystemParameter artifactsRow = _cache.GetOrAdd(
                    SystemParameterKeys.ProductArtifactsPath,
                    () => systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath),
                    System.DateTimeOffset.Now.AddMinutes(5));
                
                // The parameter value is JSON holding several artifacts. Only the LoggingService
                // artifact is pulled out, and its Uri is replaced with the configured endpoint
                // address.
                var restApiEndPointArtifact =
                    artifactsRow.Value.GetArtifactFromJsonString(VALRITO.Libraries.Model.Core.ArtifactTypes.LoggingService);
                restApiEndPointArtifact.Uri = GetEndPointAddressByName(nameof(GallerelEndPointArtifacts.LoggingServiceEndPoint));
                
                _apiConnection = new ApiConnection(restApiEndPointArtifact);
                // A new key is generated on every construction and written back below, so the
                // stored artifact holds the same key as _apiConnection.
                _apiConnection.GenerateNewXApiKey();

                // And save API Key
                restApiEndPointArtifact.XApiKey = _apiConnection.XApiKey;
                // The updated artifact is merged back into the JSON string, and Save persists it
                // under the generated user id.
                artifactsRow.Value = artifactsRow.Value.SetArtifactToJsonString(restApiEndPointArtifact);
                systemParameterManager.Save(artifactsRow, _authenticatedUserId);
                
                // firstStart is true here, so the database must be created successfully before the
                // plugins and processing items are set up.
                StartWorkerThreads(cleanUpTimerInterval, messageProcessingTimerInterval, true);

                //Start API-service
                var serviceApi =
                    new ServiceApi(_version, ref _apiConnection, _currentUser, ref _settings, this, ref _processingPlugins);
                // The web host starts last, after all work items are registered and started.
                InternalStart(serviceApi);
            }
            catch (ConfigurationErrorsException ex)
            {
                _log.Error("ConfigurationErrorsException", ex);
                // Configuration errors, including the wrapped SqlException from GetIntervals, go
                // only to log4net and are not written to the event log.
                throw ex;
            }
            catch (Exception ex)
            {
                _log.Error("Exception during start of Core", ex);
                // Other failures are also written to the Windows event log under the service name
                // as source, then rethrown unchanged.
                EventLog eventLog = new EventLog { Source = _settings.ServiceName };
                eventLog.WriteEntry(ex.ToString(), EventLogEntryType.Error);
                throw;
            }
        }

        /// <summary>
        /// Both parameters must parse as double. A null parameter or a bad value throws
        /// ArgumentException that quotes the raw value. Only the second lookup turns a SqlException
        /// into ConfigurationErrorsException. Cache entries expire after 5 and 15 minutes
        /// respectively.
        /// </summary>
        internal void GetIntervals(out double cleanUpTimerInterval, out double messageProcessingTimerInterval)
        {
            //Get system parameters values
            SystemParameter sysParCleanUpTimerInterval = _cache.GetOrAdd(
                SystemParameterKeys.CleanUpTimerInterval,
                () => systemParameterManager.GetByKey(SystemParameterKeys.CleanUpTimerInterval),
                System.DateTimeOffset.Now.AddMinutes(5));

            if (sysParCleanUpTimerInterval == null ||
                !double.TryParse(sysParCleanUpTimerInterval.Value, out cleanUpTimerInterval))
            {
                throw new ArgumentException("The System Parameter CleanUpTimerInterval for the timer interval is not a valid double, value='" + sysParCleanUpTimerInterval?.Value + "'");
            }

            SystemParameter sysParMessageProcessingTimerInterval;

            try
            {
                sysParMessageProcessingTimerInterval = _cache.GetOrAdd(
                SystemParameterKeys.MessageProcessingTimerInterval,
                () => systemParameterManager.GetByKey(SystemParameterKeys.MessageProcessingTimerInterval),
                System.DateTimeOffset.Now.AddMinutes(15));
            }
            catch (SqlException sqlEx)
            {
                throw new ConfigurationErrorsException("Could not connect and retrieve data from Gallerel Config Database, check connectionString and permissions.", sqlEx);
            }
         

            if (sysParMessageProcessingTimerInterval == null || !double.TryParse(sysParMessageProcessingTimerInterval.Value, out messageProcessingTimerInterval))
            {
                throw new ArgumentException("Message processing timer interval value is not of a valid Double data type, value='" + sysParMessageProcessingTimerInterval?.Value + "'.");
            }
        }

        /// <summary>
        /// Registers eight work items with the controller and stores the controller in the settings
        /// at the end. With firstStart false, the database item is registered but not awaited.
        /// </summary>
        internal void StartWorkerThreads(double cleanUpTimerInterval, double messageProcessingTimerInterval, bool firstStart)
        {
            // To ensure we have the database ready...
            WorkItem workItemTimerCreateDatabase = new CreateDatabaseWorkItem(TimeHelper.SecondsToMilliseconds(_createLogDatabaseTimerInterval), _currentUser, ref _settings);
            workItemController.AddWorkItem(workItemTimerCreateDatabase, false);

            if (firstStart)
            {
                // The first run is awaited so that a CriticalErrorException from database creation
                // stops startup instead of surfacing later.
                workItemTimerCreateDatabase.Start(true);
                workItemTimerCreateDatabase.CompletedRun.WaitOne();

                if (((CreateDatabaseWorkItem)workItemTimerCreateDatabase).CriticalErrorException != null)
                {
                    throw ((CreateDatabaseWorkItem)workItemTimerCreateDatabase).CriticalErrorException;
                }
            }

            // Clearing drops plugins from a previous start so the checker's run rebuilds the bag
            // from scratch.
            _processingPlugins.Clear();

            //Check for Plugins
            WorkItem workItemTimerPluginChecker = new PluginCheckerWorkerItem(_checkForChangesInterval, _currentUser, ref _settings, ref _processingPlugins);
            workItemController.AddWorkItem(workItemTimerPluginChecker, false);
            workItemTimerPluginChecker.Start(true);
            // Blocks until the checker has filled the bag, because the processing items below get
            // the bag at construction.
            workItemTimerPluginChecker.CompletedRun.WaitOne();

            // Create work items
            // ACTIVE
            WorkItem workItemTimerEventProcessorActive = new EventProcessingActiveDatabaseWorkItem(messageProcessingTimerInterval,
                _currentUser, ref _settings, ref _processingPlugins);
            // The active processor runs at the configured message interval, which is passed
            // without conversion.
            workItemController.AddWorkItem(workItemTimerEventProcessorActive, false);

            // ARCHIVE
            WorkItem workItemTimerEventProcessorArchive = new EventProcessingArchiveDatabaseWorkItem(messageProcessingTimerInterval * 10,
                _currentUser, ref _settings, ref _processingPlugins);
            // The archive processor runs ten times less often. For example, an interval of 2000
            // becomes 20000.
            workItemController.AddWorkItem(workItemTimerEventProcessorArchive, false);

            // CLEAN ACTIVE

            WorkItem workItemTimerCleanActive = new CleanActiveDatabaseWorkItem(cleanUpTimerInterval, _currentUser, ref _settings);
            workItemController.AddWorkItem(workItemTimerCleanActive, false);

            // CLEAN ARCHIVE
            WorkItem workItemTimerCleanArchive = new CleanArchiveDatabaseWorkItem(cleanUpTimerInterval, _currentUser, ref _settings);
            workItemController.AddWorkItem(workItemTimerCleanArchive, false);

            // MAINTAIN ACTIVE
            WorkItem workItemTimerMaintenanceActive = new MaintenanceActiveDatabaseWorkItem(TimeHelper.SecondsToMilliseconds(5), _currentUser, ref _settings);
            // Both maintenance items use a fixed 5-second interval, independent of the system
            // parameters.
            workItemController.AddWorkItem(workItemTimerMaintenanceActive, false);

            // MAINTAIN ARCHIVE
            WorkItem workItemTimerMaintenanceArchive = new MaintenanceArchiveDatabaseWorkItem(TimeHelper.SecondsToMilliseconds(5), _currentUser, ref _settings);
            workItemController.AddWorkItem(workItemTimerMaintenanceArchive, false);

            // Starts the registered items, two of which were already started above.
            workItemController.StartAll();

            ((ExtendedServiceSettings)_settings).WorkItemController = workItemController;
        }

        private void InternalStart(ServiceApi serviceApi)
        {
            // Hosts ServiceApi using the instance already built with the connection, settings and
            // plugin bag.
            base.StartWebServiceHost(typeof(ServiceApi), serviceApi);
        }

        public void Stop()
        {
            _log.Info("Stopping Core...");

            // Nulling the host after closing it means a repeated Stop skips the close.
            if (_webServiceHost != null)
            {
                _webServiceHost.Close();
                _webServiceHost = null;
            }

            // Work items are stopped after the API host, so no requests arrive while they shut
            // down.
            workItemController.StopAll();
        }
    }
}
