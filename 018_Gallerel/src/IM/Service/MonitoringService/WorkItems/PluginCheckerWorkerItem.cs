/*
 * A timed work item that runs only with a valid serial key. It runs the alarm plugin syncer and
 * then the custom field plugin syncer, passing each a new timed audit helper and false. Both
 * syncers are built once in the constructor from the extended settings and a first audit helper,
 * and they are reused on every run. An exception in the alarm sync skips the custom field sync for
 * that run and is saved as one error audit entry.
 */
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Service.Contracts;
using IM.Service.MonitoringService.Models;
using System;
using VALRITO.Libraries.Model.Log;


namespace IM.Service.MonitoringService.WorkItems
{
	using VALRITO.Libraries.Service.Models;
	using VALRITO.Libraries.Service.WorkItems;
	using VALRITO.Libraries.Utils.Helpers;

	/// <summary>
	/// Checks the alarm and custom field plugins for modifications and synchronizes them.
	/// </summary>
	internal class PluginCheckerWorkerItem : CoreServiceWorkItem
    {
        private readonly ExtendedServiceSettings _settings;
		private readonly AlarmPluginSyncer _alarmPluginSyncer;
	    private readonly CustomFieldPluginSyncer _customFieldPluginSyncer;

		internal PluginCheckerWorkerItem(double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            WorkItemName = "PluginCheckerWorkerItem";

            _settings = (ExtendedServiceSettings)settings;

			var auditHelperModifiedPlugins = new LogAuditHelper("Monitoring Service", "Plugin Checker Worker");
			auditHelperModifiedPlugins.StartTimer();

			// _settings is passed by ref, so the syncers receive the field itself. Because the
			// field is readonly, taking it by ref is allowed only inside the constructor.
			_alarmPluginSyncer = new AlarmPluginSyncer(currentUser, ref _settings, auditHelperModifiedPlugins);
			_customFieldPluginSyncer = new CustomFieldPluginSyncer(currentUser, ref _settings, auditHelperModifiedPlugins);
        }

        protected override void Run()
        {
	        if (!IsSerialKeyValid)
	        {
		        return;
	        }

	        try
	        {
		        // Each run gets its own helper and timer, separate from the helper given to the
		        // syncers in the constructor.
		        var auditHelperModifiedPlugins = new LogAuditHelper("Monitoring Service", "Plugin Checker Worker");

		        auditHelperModifiedPlugins.StartTimer();

		        this._alarmPluginSyncer.Sync(auditHelperModifiedPlugins, false);
				this._customFieldPluginSyncer.Sync(auditHelperModifiedPlugins, false);
	        }
	        catch (Exception exc)
	        {
		        auditManager.Save($"Gallerel Monitoring Service: {exc}", LogAuditLevel.Error);
	        }
        }
    }
}
