/*
 * A timed work item that applies auto-healing rules through an AutoHealingsHelper built fresh on
 * each run. The helper gets the connection string, the user, the audit manager, a timed audit
 * helper and the shared dictionary of per-agent synchronizer work items. It runs only with a valid
 * serial key. Any exception is saved as a faulted audit entry and is also logged.
 */
using VALRITO.Libraries.CoreServices;
using IM.Service.MonitoringService.Helpers;
using IM.Service.MonitoringService.Models;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;

namespace IM.Service.MonitoringService.WorkItems
{
	using System;

	/// <summary>
	/// Checks all Monitor Agents if any self-healing actions are to be performed
	/// </summary>
	public class AutoHealingWorkerItem : CoreServiceWorkItem
    {
        private readonly ExtendedServiceSettings _settings;
        private Dictionary<int, SourceSynchronizerWorkerItem> _sourceSynchronizerWorkerItems;

        public AutoHealingWorkerItem(double interval, string currentUser, ref IServiceSettings settings, ref Dictionary<int, SourceSynchronizerWorkerItem> sourceSynchronizerWorkerItems)
            : base(interval, currentUser, ref settings)
        {
            // This keeps the same dictionary instance, not a copy. Entries its owner adds or
            // removes later are therefore visible to the helper.
            _sourceSynchronizerWorkerItems = sourceSynchronizerWorkerItems;

            WorkItemName = "AutoHealingWorkerItem";

            _settings = (ExtendedServiceSettings)settings;
        }

        protected override void Run()
        {
	        if (!this.IsSerialKeyValid)
	        {
		        return;
	        }

	        // A new audit helper is created on each run, so each run's audit entries get their own
	        // timer.
	        var auditHelper = new LogAuditHelper("Monitoring Service", "Auto Healing Worker");
	        
	        try
	        {
		        auditHelper.StartTimer();

				var helper = new AutoHealingsHelper(this._settings.ConnectionString, this.CurrentUser, this.auditManager, auditHelper, ref this._sourceSynchronizerWorkerItems);

				helper.Run();
			}
	        catch (Exception exc)
	        {
		        // The audit text embeds the full exception. The log call receives the message and
		        // the exception separately.
		        string message = $"There is a problem to apply the auto healing rules, '{exc}'";
		        var audit = auditHelper.CreateLog(message, LogAuditStatus.Faulted, LogAuditLevel.Error);

		        auditManager.Save(audit);
				this.LogError($"There is a problem to apply the auto healing rules", exc);
			}
		}
    }
}
