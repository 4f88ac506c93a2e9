/*
 * A per-agent work item that, when the serial key is valid, asks a SourceSyncer to sync one
 * monitoring agent and send notifications. If the syncer reports the agent deleted, the work item
 * stops itself. Otherwise it adopts the polling interval the syncer read. Each run writes
 * starting, completed or faulted audit entries and matching log lines. SyncPollingInterval passes
 * any interval through CheckAndGetMinPollingInterval, which raises values below 5 to 5, and
 * changes the timer only when the result differs from the current Interval.
 */
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using System;
using VALRITO.Libraries.Model.Log;

namespace IM.Service.MonitoringService.WorkItems
{
	/// <summary>
	/// Monitors Monitor Agents for changes and for state changes.
	/// </summary>
	public class SourceSynchronizerWorkerItem : CoreServiceWorkItem
	{
		private readonly SourceSyncer _sourceSyncer;
		private readonly IServiceSettings _settings;
		private readonly int _id;
		private readonly string _name;

		internal SourceSynchronizerWorkerItem(double interval, string currentUser, ref IServiceSettings settings, int monitorAgentId, string monitorAgentName) : base(interval, currentUser, ref settings)
		{
			_name = monitorAgentName;
			_id = monitorAgentId;
			// The name includes the agent id, so the logs of several synchronizers can be told
			// apart.
			WorkItemName = $"SourceSynchronizer({_id})";
			_settings = settings;
			// The syncer receives the same starting interval and agent id as this work item.
			_sourceSyncer = new SourceSyncer(interval, currentUser, ref settings, _id);
		}

		protected override void Run()
		{
			if (!IsSerialKeyValid)
			{
				return;
			}

			var auditManagerSourceSynchronizerItem = new LogAuditHelper("Monitoring Service", "Source Synchronizer Worker");

			string message = string.Empty;

			try
			{
				auditManagerSourceSynchronizerItem.StartTimer();

				message = "Start " + SynchronizingNameId();
				auditManager.Save(auditManagerSourceSynchronizerItem.CreateLog(message, LogAuditStatus.Starting, LogAuditLevel.Information));
				base.LogInformation(message);

				// The syncer sets stopWorker. Because the audit helper is passed by ref, the
				// syncer may replace it, and the entries written afterwards use whichever helper
				// it leaves.
				_sourceSyncer.SyncAndNotify(out bool stopWorker, ref auditManagerSourceSynchronizerItem);

				if (stopWorker)
				{
					message = "Stopping worker for " + SynchronizingNameId() + ", the Monitor Agent is marked as deleted";
					auditManager.Save(auditManagerSourceSynchronizerItem.CreateLog(message, LogAuditStatus.Running, LogAuditLevel.Information));
					base.LogInformation(message);
					// After Stop, the completed entry below is still written.
					Stop(); //Stop the thread
				}
				else
				{
					//Sync interval in case the source changed it in the database.
					SyncPollingInterval(_sourceSyncer.sourcePollingInterval);
				}

				// message holds the last text set: the start message, or the stopping message if
				// the worker stopped.
				LogAudit audit = auditManagerSourceSynchronizerItem.CreateLog(message, LogAuditStatus.Completed, LogAuditLevel.Information);
				auditManager.Save(audit);

				// audit.Duration is read as milliseconds to build the readable duration.
				message = "Completed " + SynchronizingNameId() + ", Duration: " + TimeSpans.ToReadableString(TimeSpan.FromMilliseconds(audit.Duration), 1, default(TimeSpans.DisplayFormat));
				base.LogInformation(message);
			}
			catch (Exception exc)
			{
				message = $"Failed while {SynchronizingNameId()}, Exception: '{exc}'";
				auditManager.Save(auditManagerSourceSynchronizerItem.CreateLog(message, LogAuditStatus.Faulted, LogAuditLevel.Error));
				base.LogError("Failed while " + SynchronizingNameId() + " Exception", exc);
			}
		}
		
		private string SynchronizingNameId()
		{
			return $"synchronizing Monitoring Agent '{_name}' with id {_id}";
		}

		/// <summary>
		/// Sync polling Interval
		/// </summary>
		/// <param name="interval"></param>
		public void SyncPollingInterval(double interval)
		{
			interval = SourceCoordinatorWorkerItem.CheckAndGetMinPollingInterval(interval);

			// For example, with a current Interval of 30000, an argument of 30000 changes nothing.
			// An argument of 3 is raised to 5 and, since 5 differs, it is applied.
			if (Interval != interval)
			{
				UpdateInterval(interval);
			}
		}
	}
}
