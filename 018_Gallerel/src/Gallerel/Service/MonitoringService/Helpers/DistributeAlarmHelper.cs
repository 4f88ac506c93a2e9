/*
 * Sends an alarm to a plugin by matching the plugin's direct base class against four known plugin
 * kinds. It calls either the live or the test execution, passing the alarm settings and, for two
 * of the kinds, the alarm's specific options. Only the two distribution kinds return an
 * AlarmDistribution. SaveHistory stores that distribution's history entries for one monitor view
 * and logs each entry by its status. CreateLightStylesheet builds the lighter stylesheet form that
 * the plugins receive.
 */
using System;
using System.Linq;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Models.Generic.Api;
using VALRITO.Libraries.Plugins.Core.Alarms;
using VALRITO.Libraries.Plugins.Core.Alarms.Interfaces;
using VALRITO.Libraries.Plugins.Core.Alarms.Models;
using VALRITO.Libraries.Plugins.Core.AlarmPlugin.Models;
using log4net;

namespace Gallerel.Service.MonitoringService.Helpers
{
	internal class DistributeAlarmHelper
	{
		private static readonly ILog _log = LogManager.GetLogger("DistributeAlarmHelper");

		/// <summary>
		/// Returns null for the two non-distribution kinds, so callers get a result only from
		/// distribution plugins; SaveHistory does nothing when given that null.
		/// </summary>
		internal static AlarmDistribution SendAlarm(IAlarmPluginBase alarmPlugin, Alarm alarm, AlarmObject alarmObject, LightStylesheet lightStylesheet)
		{
			var pluginType = alarmPlugin.GetType();
			var alarmPluginBase = typeof(AlarmPlugin);
			var alarmPluginSpecificOptionsType = typeof(AlarmPluginSpecificOptions);
			var alarmPluginDistributionType = typeof(AlarmPluginDistribution);
			var alarmPluginSpecificOptionsDistributionType = typeof(AlarmPluginSpecificOptionsDistribution);

			AlarmDistribution alarmDistribution = null;

			// Only the immediate BaseType is compared. A plugin that derives from one of these
			// classes through an intermediate class matches no branch and ends in the exception
			// below.
			if (pluginType.BaseType == alarmPluginBase)
			{
				(alarmPlugin as IAlarmPlugin).ExecuteAlarm(alarmObject, lightStylesheet, alarm.Settings);
			}
			else if (pluginType.BaseType == alarmPluginSpecificOptionsType)
			{
				(alarmPlugin as IAlarmPluginSpecificOptions).ExecuteAlarm(alarmObject, lightStylesheet, alarm.Settings, alarm.SpecificOptions);
			}
			else if (pluginType.BaseType == alarmPluginDistributionType)
			{
				// Only distribution plugins hand back a result, which carries the history entries
				// that SaveHistory consumes.
				alarmDistribution = (alarmPlugin as IAlarmPluginDistribution).ExecuteAlarm(alarmObject, lightStylesheet, alarm.Settings);
			}
			else if (pluginType.BaseType == alarmPluginSpecificOptionsDistributionType)
			{
				alarmDistribution = (alarmPlugin as IAlarmPluginSpecificOptionsDistribution).ExecuteAlarm(
					alarmObject,
					lightStylesheet,
					alarm.Settings,
					alarm.SpecificOptions);
			}
			else
			{
				throw new ArgumentException($"There is a problem to distribute the alarm. Alarm plugin of type: \'{pluginType.BaseType.FullName}\' is not known");
			}

			return alarmDistribution;
		}

		/// <summary>
		/// Follows SendAlarm branch for branch but calls the test entry points. The same
		/// direct-base-type rule applies, and the result is again null for the non-distribution
		/// kinds.
		/// </summary>
		internal static AlarmDistribution TestAlarm(IAlarmPluginBase alarmPlugin, Alarm alarm, AlarmObject alarmObject, LightStylesheet lightStylesheet)
		{
			var pluginType = alarmPlugin.GetType();
			var alarmPluginBase = typeof(AlarmPlugin);
			var alarmPluginSpecificOptionsType = typeof(AlarmPluginSpecificOptions);
			var alarmPluginDistributionType = typeof(AlarmPluginDistribution);
			var alarmPluginSpecificOptionsDistributionType = typeof(AlarmPluginSpecificOptionsDistribution);
			AlarmDistribution alarmDistribution = null;

			if (pluginType.BaseType == alarmPluginBase)
			{
				(alarmPlugin as IAlarmPlugin).ExecuteTestAlarm(alarmObject, lightStylesheet, alarm.Settings);
			}
			else if (pluginType.BaseType == alarmPluginSpecificOptionsType)
			{
				(alarmPlugin as IAlarmPluginSpecificOptions).ExecuteTestAlarm(alarmObject, lightStylesheet, alarm.Settings, alarm.SpecificOptions);
			}
			else if (pluginType.BaseType == alarmPluginDistributionType)
			{
				alarmDistribution = (alarmPlugin as IAlarmPluginDistribution).ExecuteTestAlarm(alarmObject, lightStylesheet, alarm.Settings);
			}
			else if (pluginType.BaseType == alarmPluginSpecificOptionsDistributionType)
			{
				alarmDistribution = (alarmPlugin as AlarmPluginSpecificOptionsDistribution).ExecuteTestAlarm(
					alarmObject,
					lightStylesheet,
					alarm.Settings,
					alarm.SpecificOptions);
			}
			else
			{
				throw new ArgumentException($"Alarm plugin of type {pluginType.BaseType.FullName}, is not known and no alarm could be distributed for testing");
			}

			return alarmDistribution;
		}

		internal static LightStylesheet CreateLightStylesheet(Stylesheet stylesheet)
		{
			if (null != stylesheet)
			{
				// Any template type other than XSLT is treated as Liquid, so only one of the XSLT
				// or Liquid properties is set, both from Template.
				return stylesheet.TemplateType == StylesheetTemplateType.XSLT ? 
					new LightStylesheet
			{
				Name = stylesheet.Name,
				Description = stylesheet.Description,
				XSLT = stylesheet.Template
			} : new LightStylesheet
				{
					Name = stylesheet.Name,
					Description = stylesheet.Description,
					Liquid = stylesheet.Template
				};
			}
			// A null stylesheet yields null rather than an empty LightStylesheet.
			return null;
		}

		/// <summary>
		/// Stores one notification for each history entry whose MonitorViewIds contains this view's
		/// id; entries that belong only to other views are skipped.
		/// </summary>
		internal static void SaveHistory(DistributedNotificationManager distributedNotificationManager, AlarmDistribution alarmDistribution,
			MonitorView monitorView, Alarm alarm, Guid correlationId)
		{
			if (alarmDistribution != null)
			{
				foreach (var history in alarmDistribution.History.Where(h => h.MonitorViewIds.Any(monitorViewId => monitorViewId == monitorView.MonitorViewId)))
				{
					var log = $"MonitorViewId: {monitorView.MonitorViewId} [AlarmHistory] {history.LogDateTime} - {history.LogText}";

					// MonitorViewId.Value throws if the view has no id. The alarm history status
					// is converted to a notification status code by a plain numeric cast.
					var distributedNotification = new DistributedNotification
					{
						NotificationType = NotificationType.Alarm,
						MonitorViewId = monitorView.MonitorViewId.Value,
						AlarmId = alarm.AlarmId,
						LogDateTime = history.LogDateTime,
						LogText = history.LogText,
						StatusCode = (NotificationStatusCode)history.StatusCode
					};

					// Inserted before logging and for every status; statuses other than OK,
					// Warning and Error are stored but not logged.
					distributedNotificationManager.Insert(distributedNotification, correlationId);

					if (history.StatusCode == AlarmHistoryStatusCode.OK)
					{
						_log.Info(log);
					}
					else if (history.StatusCode == AlarmHistoryStatusCode.Warning)
					{
						_log.Warn(log);
					}
					else if (history.StatusCode == AlarmHistoryStatusCode.Error)
					{
						_log.Error(log);
					}
				}
			}
		}
	}
}
