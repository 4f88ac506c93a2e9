/*
 * Starts the monitoring service: on construction it reads the cleanup interval, refreshes the
 * service's API artifact with a new API key and saves it back as a system parameter, starts the
 * background work items, then hosts ServiceApi as a web service. The plugin checker must finish
 * its first run before the other work items are created. The source coordinator's synchronizer
 * work items are handed by ref to both the auto-healing worker and ServiceApi. Stop closes the
 * host and then stops the work items through the same controller.
 */
using System;
using LazyCache;
using System.Configuration;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Common;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Common.ProductSecurity;
using VALRITO.Libraries.Contracts.ServiceContracts;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Model.Core;
using VALRITO.Libraries.Models.Generic.Artifacts;
using VALRITO.Libraries.Models.Generic.Artifacts.Extensions;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.WorkItems.Base;
using Gallerel.Service.MonitoringService.Models;
using Gallerel.Service.MonitoringService.WorkItems;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Backend.Tests")]

namespace Gallerel.Service.MonitoringService;

/// <summary>
/// Core class for the Monitoring web service. This is the brain that will trigger everything else to happen inside
/// the service.
/// </summary>
public class Core : CoreServiceWorkItemController
{
    /// <summary>
    /// These three fields are not reassigned in this class, so their defaults are the intervals
    /// handed to the work items.
    /// </summary>
    private int _checkForChangesInterval = 30000; // Default Is 30 sec
    private int _checkForPluginChangesInterval = 120000; // Default Is 2 minutes
    private int _checkForSourceConfigurationBackupInterval = (1000*60*60*4); // 4 hours

    private readonly LazyCache.IAppCache _cache;

    public Core(ref IServiceSettings settings) : base(typeof(Core), ref settings)
    {
        // The cache wraps the shared cache for this connection string, and both system parameter
        // lookups in this class keep their result for five minutes.
        _cache = new LazyCache.CachingService(VALRITO.Libraries.Common.Cache.CacheManager.Instance.GetCache(settings.ConnectionString));

        try
        {
            LogDebug("Init");

            // Runs first so that an invalid cleanup interval throws before any API key is
            // generated or any work item is started.
            GetIntervals(out var cleanUpTimerInterval);

            var parameter = _cache.GetOrAdd(SystemParameterKeys.ProductArtifactsPath, () => systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath), DateTimeOffset.Now.AddMinutes(5));
            var artifact = ArtifactExtension.GetArtifactFromJsonString(parameter.Value, ArtifactTypes.MonitoringService);

            // The stored artifact's Uri is overwritten on each start with the address of the
            // configured endpoint.
            artifact.Uri = GetEndPointAddressByName("MonitoringServiceEndPoint");

            _apiConnection = new ApiConnection(artifact);
            // A new API key is generated on every construction and written back into the JSON
            // parameter, so the saved artifact carries the key this connection holds.
            _apiConnection.GenerateNewXApiKey();
            artifact.XApiKey = _apiConnection.XApiKey;
            parameter.Value = ArtifactExtension.SetArtifactToJsonString(parameter.Value, artifact);
            systemParameterManager.Save(parameter, SequentialGuid.NewSequentialGuid());

            var srcCoordinatorWorkerItem = this.StartWorkerThreads(cleanUpTimerInterval, true);
            // ServiceApi gets the coordinator's synchronizer list, the same one the auto-healing
            // worker receives.
            var serviceApi = new ServiceApi(_version, ref _apiConnection, _currentUser, ref _settings, this,
                                                                            ref srcCoordinatorWorkerItem._sourceSynchronizerWorkerItems);

            StartWebServiceHost(typeof (ServiceApi), serviceApi);
        }
        catch (ConfigurationErrorsException ex)
        {
            LogError("Error in constructor ConfigurationErrorsException", ex);
            throw ex;
        }
        catch (Exception ex)
        {
            LogError("Error in constructor Exception", ex);
            // Besides the log, the failure goes to the Windows event log with the service name as
            // source, and the exception is rethrown so construction fails.
            new EventLog { Source = _settings.ServiceName }.WriteEntry(ex.ToString(), EventLogEntryType.Error);
            throw ex;
        }
    }

    /// <summary>
    /// Start all worker threads that should do all the background work for the service...
    /// </summary>
    /// <param name="cleanUpTimerInterval"></param>
    /// <param name="firstStart"></param>
    /// <returns></returns>
    internal SourceCoordinatorWorkerItem StartWorkerThreads(double cleanUpTimerInterval, bool firstStart)
    {
        // BEFORE - the order is important do not change
        var pluginCheckerWorkerItem = new PluginCheckerWorkerItem(_checkForPluginChangesInterval, _currentUser, ref _settings);
        workItemController.AddWorkItem(pluginCheckerWorkerItem);
        // Started on its own ahead of StartAll so that its first run can be awaited before any
        // later work item is created.
        pluginCheckerWorkerItem.Start(true);
        pluginCheckerWorkerItem.CompletedRun.WaitOne(); // Wait until Plugins are downloaded

        // AFTER
        var sourceCoordinatorWorkerItem = new SourceCoordinatorWorkerItem(_checkForChangesInterval, _currentUser, ref _settings);
        workItemController.AddWorkItem(sourceCoordinatorWorkerItem, true);

        // The fixed intervals here (60000, 10000, 30000) use the same unit as the interval fields
        // above and are not read from configuration.
        var alarmRecurrenceWorkItem = new AlarmRecurrenceWorkItem(60000, _currentUser, ref _settings);
        workItemController.AddWorkItem(alarmRecurrenceWorkItem, true);

        var databaseCleanupWorkItem = new DatabaseCleanupWorkItem(cleanUpTimerInterval, _currentUser, ref _settings);
        workItemController.AddWorkItem(databaseCleanupWorkItem, true);

        // Source Configs
        var sourceConfigurationBackupWorkItem = new SourceConfigurationBackupWorkItem(_checkForSourceConfigurationBackupInterval, _currentUser, ref _settings);
        workItemController.AddWorkItem(sourceConfigurationBackupWorkItem);

        // Add The autohealingworker
        var autoHealingWorkerItem = new AutoHealingWorkerItem(10000, _currentUser, ref _settings, ref sourceCoordinatorWorkerItem._sourceSynchronizerWorkerItems);
        workItemController.AddWorkItem(autoHealingWorkerItem, true);

        // Start the Notification Worker
        var notifierWorkerItem = new NotifierWorkerItem(30000, _currentUser, ref _settings);
        workItemController.AddWorkItem(notifierWorkerItem, true);

        // After starting, the controller is stored on the shared settings; the cast throws
        // InvalidCastException unless the settings are an ExtendedServiceSettings.
        workItemController.StartAll();

        ((ExtendedServiceSettings) _settings).WorkItemController = workItemController;
        // Return SourceCoordinatorWorkerItem
        return sourceCoordinatorWorkerItem;
    }

    /// <summary>
    /// Stop the host and all worker threads by... STOPPING THEM!
    /// </summary>
    public void Stop()
    {
        // The host is closed before the work items stop, and the field is nulled so that a second
        // Stop skips the close.
        if (_webServiceHost != null)
        {
            _webServiceHost.Close();
            _webServiceHost = null;
        }

        workItemController.StopAll();
    }

    internal void GetIntervals(out double cleanUpTimerInterval)
    {
        var parameter = _cache.GetOrAdd(SystemParameterKeys.CleanUpTimerInterval, () => systemParameterManager.GetByKey(SystemParameterKeys.CleanUpTimerInterval), DateTimeOffset.Now.AddMinutes(5));

        // Value '3600000' gives 3600000, while 'abc' throws with Value='abc' and a missing
        // parameter shows Value=''. Parsing follows the current culture.
        if (parameter == null || !double.TryParse(parameter.Value, out cleanUpTimerInterval))
        {
            throw new ArgumentException("Delete old monitor events timer interval value is not a valid double. Value='" + parameter?.Value + "'");
        }
    }
}
