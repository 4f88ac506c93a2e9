using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Common.Time;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using VALRITO.Libraries.Common.ProductSecurity;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace IM.Service.MonitoringService.WorkItems
{
	/// <summary>
	/// Coordinates the polling interval of the Monitoring Agents.
	/// </summary>
	internal class SourceCoordinatorWorkerItem : CoreServiceWorkItem
	{
		private const int ProductId = 3;
		private const int LegacyProductId = 1;

		private readonly MonitorAgentManager _sourceManager;
		private IServiceSettings _settings;

		/// <summary>
		/// Maps agent id to its poller; the same instance is passed to other work items, so changes
		/// show up there.
		/// </summary>
		public Dictionary<int, SourceSynchronizerWorkerItem> _sourceSynchronizerWorkerItems;

		internal SourceCoordinatorWorkerItem(double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings)
		{
			WorkItemName = "SourceCoordinatorWorkerItem";

			_sourceManager = new MonitorAgentManager(settings.ConnectionString, currentUser);
			_settings = settings;
			_sourceSynchronizerWorkerItems = new Dictionary<int, SourceSynchronizerWorkerItem>();
		}

		protected override void Run()
		{
			var auditManagerSourceCoordinator = new LogAuditHelper("Monitoring Service", "Source Coordinator Worker");

			string message = string.Empty;

			try
			{
				auditManagerSourceCoordinator.StartTimer();

				var customerName = ((Parameter)systemParameterManager.GetByKey(SystemParameterKeys.CustomerName)).Value;
				var serialKey = ((Parameter)systemParameterManager.GetByKey(SystemParameterKeys.ProductKey)).Value;

				var key = SerialKeyVerification.VerifyKey(ProductId, customerName, serialKey);

				if (!key.IsValid)
				{
					key = SerialKeyVerification.VerifyKey(LegacyProductId, customerName, serialKey);
				}

				if (key.IsValid)
				{
					//Sync worker dictionary with monitoring agents
					List<MonitorAgent> sources = _sourceManager.GetAllActive();

					//Remove non-existing sources from dictionary
					foreach (int monitorAgentId in _sourceSynchronizerWorkerItems.Where(f => !sources.Any(s => s.MonitorAgentId == f.Key)).Select(f => f.Key).ToList())
					{
						_sourceSynchronizerWorkerItems[monitorAgentId].Stop();
						_sourceSynchronizerWorkerItems.Remove(monitorAgentId);
					}

					foreach (MonitorAgent source in sources)
					{
						// Intervals under 30 seconds are raised to 30 in memory only, and a
						// warning is audited on every run while the stored value stays low.
						if (source.PollingInterval < 30) // Changes a hard coded value to 30 (seconds) and syncronize it.
						{
							message = $"SourceCoordinatorWorkerItem: Polling interval is below the recommended value. Inernally changed from '{source.PollingInterval} sec' to '30 sec'";

							//Internal change to 30 secs polling interval. No change in DB.
							source.PollingInterval = 30;

							LogAudit audit = auditManagerSourceCoordinator.CreateLog(message, LogAuditStatus.Completed, LogAuditLevel.Warning);
							auditManager.Save(audit);
						}

						//Add new sources to dictionary
						if (!_sourceSynchronizerWorkerItems.ContainsKey(source.MonitorAgentId.Value))
						{
							//New sources start with or gets polling interval
							SourceSynchronizerWorkerItem item = new SourceSynchronizerWorkerItem(
								TimeHelper.SecondsToMilliseconds(CheckAndGetMinPollingInterval(source.PollingInterval)),
								CurrentUser, ref _settings, source.MonitorAgentId.Value, source.Name);

							_sourceSynchronizerWorkerItems.Add(source.MonitorAgentId.Value, item);
							//Add worker item
							workItemController.AddWorkItem(item, false);
							item.Start(true);
						}
						else
						{
							//Sync exists workers
							_sourceSynchronizerWorkerItems[source.MonitorAgentId.Value].SyncPollingInterval(TimeHelper.SecondsToMilliseconds(CheckAndGetMinPollingInterval(source.PollingInterval)));
						}
					}
				}
			}
			catch (Exception exc)
			{
				message = "SourceCoordinatorWorkerItem: There is a problem managing the source threads.";
				LogAudit audit = auditManagerSourceCoordinator.CreateLog(message, LogAuditStatus.Faulted, LogAuditLevel.Error);

				// The duration comes from the audit helper's timer, which was started at the top
				// of Run.
				string fullMessage = message + " Duration: " + TimeSpans.ToReadableString(TimeSpan.FromMilliseconds(audit.Duration), 1, default(TimeSpans.DisplayFormat));
				LogError(fullMessage, exc);
				auditManager.Save(audit);
			}
		}

		/// <summary>
		/// Raises any interval under 5 to 5 and leaves others as they are, e.g. 2 gives 5 and 45
		/// stays 45. The unit is whatever the caller passes.
		/// </summary>
		internal static double CheckAndGetMinPollingInterval(double pollingInterval)
		{
			// Start verifying Polling Interval
			//
			// If less that 5 Seconds - Is set to Minimun Polling Interval - Defined below
			double MinPollingInterval = 5; // 5 Seconds

			// Verify if we miss the Minimum Polling Interval, if so always use 5 seconds
			if (pollingInterval < MinPollingInterval)
			{
				return MinPollingInterval;
			}
			else
			{
				return pollingInterval; ;
			}
		}
	}
}
