/*
 * Deletes old monitor events from log databases on a timer. Each run with a valid serial key reads
 * the days-to-keep system parameter. It then selects the log databases that are not read-only and
 * whose start date is earlier than now minus that many days. For each selected database that is
 * available, it asks MonitorEventManager to delete old events. A failure in one database is
 * audited and the loop moves on. A failure outside the loop, such as a missing or non-numeric
 * parameter, ends the run with one faulted audit entry.
 */
using VALRITO.Libraries.CoreServices;
using IM.Service.MonitoringService.Models;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Service.Contracts;
using System;
using System.Linq;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Utils.Helpers;

namespace IM.Service.MonitoringService.WorkItems
{
	internal class DatabaseCleanupWorkItem : CoreServiceWorkItem
    {
        private readonly ExtendedServiceSettings _settings;

        private readonly MonitorEventManager monitorEventManager;

	    private readonly LogDatabasesManager logDatabaseManager;

		internal DatabaseCleanupWorkItem(double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            WorkItemName = "DatabaseCleanupWorkItem";

            this._settings = (ExtendedServiceSettings)settings;

            this.monitorEventManager = new MonitorEventManager(settings.ConnectionString, currentUser);
			this.logDatabaseManager = new LogDatabasesManager(settings.ConnectionString, currentUser);
		}


        protected override void Run()
        {
            if (!IsSerialKeyValid)
            {
				return;
            }

	        var auditHelper = new LogAuditHelper("Monitoring Service", "Database Cleanup Worker");
	        string message = string.Empty;

			try
            {
                auditHelper.StartTimer();

	            message = "Start cleanup of old Monitor Events";
	            auditManager.Save(auditHelper.CreateLog(message, LogAuditStatus.Starting, LogAuditLevel.Information));

				// int.Parse throws on a non-numeric value, and the cast throws if GetByKey returns
				// something other than a Parameter. The outer handler catches both.
				int daysBack = int.Parse(((Parameter) systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMonitorEvents)).Value);
	            // For example, a daysBack of 30 at noon UTC on the 31st of a month gives a cutoff
	            // of noon on the 1st. A daysBack of 0 selects every writable database that started
	            // before now.
	            var dateTimeDiff = DateTime.UtcNow.AddDays(-1 * daysBack);

				//Get all log databases older than daysBack and that are writable
	            var oldLogDatabases = logDatabaseManager.GetAll().Where(ld => !ld.IsReadOnly && ld.StartDate < dateTimeDiff).ToList();
	            
				foreach (LogDatabase logDatabase in oldLogDatabases)
	            {
					//First check if database is available, offline backups and upgrades could cause issues
		            if (logDatabaseManager.IsAvailable(logDatabase))
		            {
			            
						//Cleanup old monitor events
			            try
			            {
				            // The cutoff is not passed here, so DeleteOldMonitorEvents decides
				            // which events count as old. The cast of CorrelationId to Guid throws
				            // if it is null.
				            monitorEventManager.DeleteOldMonitorEvents(logDatabase, (Guid)auditHelper.CorrelationId);
							
			            }
			            catch (Exception exc)
			            {
				            message = $"Failed to cleanup old Monitor Events in database {logDatabase.DatabaseOnServerToString()}, exception '{exc}'";
				            auditManager.Save(auditHelper.CreateLog(message, LogAuditStatus.Faulted, LogAuditLevel.Error));
						}
					}
	            }

	            // The run is reported as completed even if some databases failed or were skipped
	            // as unavailable.
	            message = "The cleanup of old Monitor Events ran to completion";
	            auditManager.Save(auditHelper.CreateLog(message, LogAuditStatus.Completed, LogAuditLevel.Information));
			}
            catch (Exception exc)
            {
	            message = $"Failed to cleanup old Monitor Events, exception '{exc}'";
				auditManager.Save(auditHelper.CreateLog(message, LogAuditStatus.Faulted, LogAuditLevel.Error));
			}
        }
    }
}
