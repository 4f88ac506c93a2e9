/*
 * A timed work item that asks a RecurrenceSyncer to sync, but only when the serial key is valid.
 * Exceptions are logged and saved as error audits, so none of them leave Run.
 */
using System;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using IM.Service.MonitoringService.Models;

namespace IM.Service.MonitoringService.WorkItems
{
	internal class AlarmRecurrenceWorkItem : CoreServiceWorkItem
	{
		private readonly ExtendedServiceSettings _settings;

		private readonly RecurrenceSyncer _recurrenceSyncer;

		internal AlarmRecurrenceWorkItem(double interval, string currentUser, ref IServiceSettings settings)
	   : base(interval, currentUser, ref settings)
		{
			WorkItemName = "AlarmRecurrenceWorkItem";

			_settings = (ExtendedServiceSettings)settings;

			// The syncer is built once, with the same settings reference, and is reused on every
			// run.
			_recurrenceSyncer = new RecurrenceSyncer(ref settings, currentUser);
		}

		protected override void Run()
		{
			// With an invalid key the run does nothing and writes no log entry.
			if (IsSerialKeyValid)
			{
				try
				{
					_recurrenceSyncer.Sync();
				}
				catch (Exception exc)
				{
					var message = $"{WorkItemName}: There is problem with the Recurrence Run";
					LogError(message, exc);
					auditManager.Save($"{message}. Exception: {exc}", LogAuditLevel.Error);
				}
			}
		}
	}
}
