/*
 * Resends alarms on a schedule for monitor views that use recurrence. Sync loads those views and
 * sets each view's status to the highest expected status code among its resources. For every alarm
 * that allows recurrence, it reloads the alarm and its recurrence record for that view, then picks
 * the resend interval that matches the last sent status code. When that interval has passed,
 * ExecuteAlarm finds the loaded plugin for the alarm, builds and sends the alarm object, saves
 * history and stamps the new sent status and UTC time. Failures are logged instead of being passed
 * to the caller.
 */
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Common.ProductSecurity;
using VALRITO.Libraries.Core; // AlarmManager - DistributedNotificationManager
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Models.Generic.ProductSecurity;
using VALRITO.Libraries.Plugins.Core.Alarms; // ProductStatus - AlarmObject
using VALRITO.Libraries.Plugins.Core.Alarms.Interfaces; // IAlarmPluginBase
using VALRITO.Libraries.Plugins.Core.Alarms.Models;
using VALRITO.Libraries.Service.Contracts;
using IM.Service.MonitoringService.Helpers;
using IM.Service.MonitoringService.Models;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace IM.Service.MonitoringService
{
	/// <summary>
	/// Track Alarm Recurrence
	/// </summary>
	public class RecurrenceSyncer
	{
		/// <summary>
		/// Static, so all instances write to the same logger.
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger("RecurrenceSyncer");

		/// <summary>
		/// All of these managers are built in the constructor from the same connection string and
		/// user, and they are never replaced.
		/// </summary>
		private readonly AlarmManager _alarmManager;
		private readonly DistributedNotificationManager _distributedNotificationManager;
		protected readonly AuditManager _auditManager;
		private readonly SystemParameterManager _systemParameterManager;
		private readonly MonitorViewManager _monitorViewManager;
		private readonly ResourceManager _resourceManager;
		private readonly StylesheetManager _stylesheetManager;

		/// <summary>
		/// Holds the settings cast to ExtendedServiceSettings, which ExecuteAlarm uses for
		/// AlarmPlugins. The cast throws InvalidCastException in the constructor if the settings
		/// are of any other type.
		/// </summary>
		private readonly ExtendedServiceSettings _settings;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="settings"></param>
		/// <param name="currentUser"></param>
		public RecurrenceSyncer(ref IServiceSettings settings, string currentUser)
		{
			_settings = (ExtendedServiceSettings)settings;

			// Times only the manager construction, for the debug log below.
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();

			_systemParameterManager = new SystemParameterManager(settings.ConnectionString, currentUser);
			_alarmManager = new AlarmManager(settings.ConnectionString, currentUser);
			_distributedNotificationManager = new DistributedNotificationManager(settings.ConnectionString, currentUser);
			_auditManager = new AuditManager(settings.ConnectionString, currentUser);
			_monitorViewManager = new MonitorViewManager(settings.ConnectionString, currentUser);
			_resourceManager = new ResourceManager(settings.ConnectionString, currentUser);
			_stylesheetManager = new StylesheetManager(settings.ConnectionString, currentUser);

			stopwatch.Stop();
			_log.Debug(
				string.Format(
					$"RecurrenceSyncer(...) Time elapsed in constructor: {stopwatch.Elapsed.TotalMilliseconds} ms"));

			stopwatch.Reset();

		}

		/// <summary>
		/// Synchronize all Recurrences
		/// </summary>
		public bool Sync(
		   )
		{
			// An exception anywhere in the pass ends the remaining views and alarms for this call.
			// Sync returns true whether or not this happens.
			try
			{
				List<MonitorView> monitorViews = _monitorViewManager.GetMonitorViewsByRecurrence();

				if(monitorViews.Count > 0)
				{
					foreach(MonitorView monitorView in monitorViews)
					{
						// Starts at 0 and keeps the largest expected code. For example, resources
						// whose codes have numeric values 1 and 3 give the view 3. A view with no
						// resources stays at 0.
						MonitorStatusCode monitorViewStatusCode = 0;
						var resources = _resourceManager.GetAllByMessageViewId(monitorView.MonitorViewId.Value).ToList();

						foreach(Resource r in resources)
						{
							if(r.ExpectedStatusCode > monitorViewStatusCode)
								monitorViewStatusCode = r.ExpectedStatusCode;
						}

						// Sync always sets StatusCode before calling ExecuteAlarm, so the code
						// that ExecuteAlarm records is this maximum.
						monitorView.StatusCode = monitorViewStatusCode;

						// Resources in this MonitorView yet having Error.
						monitorView.Resources = resources.Where(r => r.ExpectedStatusCode > 0).ToList();

						foreach(Alarm alarm in monitorView.Alarms)
						{
							if(alarm.AllowRecurrence)
							{
								// Lets check if we allow Recurrence and if it's time to resend the alarm
								Alarm tempAlarm;
								// Loads a fresh copy of the alarm, then copies the view entry's
								// SpecificOptions and SpecificStylesheetId over whatever the
								// stored alarm carries.
								tempAlarm = _alarmManager.GetById((int)alarm.AlarmId);
								tempAlarm.SpecificOptions = alarm.SpecificOptions;
								tempAlarm.SpecificStylesheetId = alarm.SpecificStylesheetId;
								tempAlarm.Recurrence = _alarmManager.GetRecurrenceForAlarmInMonitorView(
									(int)tempAlarm.AlarmId, (int)monitorView.MonitorViewId);

								// A missing recurrence record or a temporarily disabled one sends
								// nothing. The chain below checks five statuses; any other last
								// sent status, or a null interval for the matching status, also
								// sends nothing. For example, if the last send was Error and
								// ErrorTimeInterval is 15 minutes, a pass at 14 minutes skips and
								// a pass at 15 minutes or later resends.
								if(tempAlarm.Recurrence != null && tempAlarm.Recurrence.TemporarilyDisableRecurrence == false)
								{
									if(tempAlarm.Recurrence.LastSentStatusCode == MonitorStatusCode.Warning)
									{
										if(tempAlarm.Recurrence.WarningTimeInterval != null && ResendIntervalDateCheck(tempAlarm.Recurrence.WarningTimeInterval, tempAlarm.Recurrence.LastSent) == true)
										{
											ExecuteAlarm(monitorView, tempAlarm);
										}
									}
									else if(tempAlarm.Recurrence.LastSentStatusCode == MonitorStatusCode.Error)
									{
										if(tempAlarm.Recurrence.ErrorTimeInterval != null && ResendIntervalDateCheck(tempAlarm.Recurrence.ErrorTimeInterval, tempAlarm.Recurrence.LastSent) == true)
										{
											ExecuteAlarm(monitorView, tempAlarm);
										}
									}
									else if(tempAlarm.Recurrence.LastSentStatusCode == MonitorStatusCode.Ok)
									{
										if(tempAlarm.Recurrence.OkTimeInterval != null && ResendIntervalDateCheck(tempAlarm.Recurrence.OkTimeInterval, tempAlarm.Recurrence.LastSent) == true)
										{
											ExecuteAlarm(monitorView, tempAlarm);
										}
									}
									else if(tempAlarm.Recurrence.LastSentStatusCode == MonitorStatusCode.Unavailable)
									{
										if(tempAlarm.Recurrence.UnavailableTimeInterval != null && ResendIntervalDateCheck(tempAlarm.Recurrence.UnavailableTimeInterval, tempAlarm.Recurrence.LastSent) == true)
										{
											ExecuteAlarm(monitorView, tempAlarm);
										}
									}
									else if(tempAlarm.Recurrence.LastSentStatusCode == MonitorStatusCode.ConnectionError)
									{
										if(tempAlarm.Recurrence.ConnectionErrorTimeInterval != null && ResendIntervalDateCheck(tempAlarm.Recurrence.ConnectionErrorTimeInterval, tempAlarm.Recurrence.LastSent) == true)
										{
											ExecuteAlarm(monitorView, tempAlarm);
										}
									}
								}
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Logs the error and stops this pass; the exception is not rethrown.
				_log.Error("There is a problem with the Sync() operation.", ex);
			}

			return true;
		}

		private void ExecuteAlarm(MonitorView monitorView, Alarm alarm)
		{
			// Reads the file version of the executing assembly, which goes into the alarm object
			// as the version.
			string gallerelVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

			// Get some data.
			var environment = this._systemParameterManager.GetByKey(VALRITO.Libraries.Core.SystemParameterKeys.EnvironmentName).Value;
			// These lookups and GetProductStatus run outside the try below. An exception from them
			// reaches Sync's catch and stops the rest of the pass instead of only this alarm.
			var customerName = this._systemParameterManager.GetByKey(VALRITO.Libraries.Core.SystemParameterKeys.CustomerName).Value;
			ProductStatus productStatus = GetProductStatus();

			// If no loaded plugin has this alarm id, the alarm is logged and skipped, and the rest
			// of the pass continues.
			IAlarmPluginBase alarmPlugin = _settings.AlarmPlugins.Where(ap => ap.AlarmPluginId == alarm.AlarmId).FirstOrDefault();
			if (alarmPlugin == null)
			{
				_log.Error($"No loaded alarm plugin found for AlarmId={alarm.AlarmId}.");
				return;
			}

			// Gives this send one id, which SaveHistory stores with the history entry.
			var sendAlarmId = SequentialGuid.NewSequentialGuid();

			try
			{
				_log.Debug($"Executing alarm for Alarm Plugin with Id={alarmPlugin.AlarmPluginId}.");
				_log.Debug($"Number of resources '{monitorView.Resources.Count}', Environment '{environment}', Customer '{customerName}', Version '{gallerelVersion}'.");

				#region Prepare AlarmObject
				// Wraps the single view in a list and passes only the resources Sync kept, those
				// with a code above zero.
				AlarmObject alarmObject = AlarmConvertModelContractHelper.CreateAlarmObject(new List<MonitorView>() { monitorView }, monitorView.Resources.ToList(), environment, customerName, gallerelVersion, this._settings);

				#endregion

				if (alarmObject != null)
				{
					alarmObject.ProductStatus = productStatus;

					Stylesheet stylesheet = null;

					// If Alarm Plugin use XSLT, grab the one used by the plugin.
					if (alarm.UsingStylesheet)
					{
						// A per-view stylesheet id takes priority over the alarm's own stylesheet.
						// If the alarm does not use a stylesheet, the value stays null.
						if (alarm.SpecificStylesheetId.HasValue)
						{
							stylesheet = this._stylesheetManager.GetById(alarm.SpecificStylesheetId.Value);
						}
						else
						{
							stylesheet = alarm.Stylesheet;
						}
					}

					// Invoke Alarm Plugin and create a readable AlarmDistribution class for error reporting and DistributedNotification
					AlarmDistribution alarmDistribution = DistributeAlarmHelper.SendAlarm(alarmPlugin, alarm, alarmObject, DistributeAlarmHelper.CreateLightStylesheet(stylesheet));

					//Save to logs
					DistributeAlarmHelper.SaveHistory(this._distributedNotificationManager, alarmDistribution, monitorView, alarm, sendAlarmId);

					MonitorStatusCode monitorViewStatusCode;
					// Falls back to Ok when the view has no status code.
					if (monitorView.StatusCode.HasValue)
					{
						monitorViewStatusCode = monitorView.StatusCode.Value;
					}
					else
					{
						monitorViewStatusCode = MonitorStatusCode.Ok;
					}

					// Set Recurrence values
					this._alarmManager.SetSentForAlarmInMonitorView((int)alarm.AlarmId, (int)monitorView.MonitorViewId, monitorViewStatusCode, DateTime.UtcNow);

					// The sent stamp is written before this check, so a plugin failure still
					// resets the recurrence timer. The next resend then waits a full interval.
					if (alarmDistribution != null && alarmDistribution.Exception != null)
					{
						// Just throw exception and let the catch handle and log the result.
						throw alarmDistribution.Exception;
					}
				}
				else
				{
					// Sends this case to the catch below. No sent stamp is written, so the alarm
					// is checked again on the next pass.
					throw new InvalidDataException("AlarmObject is null...");
				}
			}
			catch(Exception ex)
			{
				// Logs and audits the failure as a warning without rethrowing, so Sync continues
				// with the next alarm.
				string eventLogMessage = $"Alarm plugin failed to Execute the alarm. AlarmId={alarmPlugin.AlarmPluginId}";

				_log.Error(eventLogMessage, ex);
				_auditManager.Save($"{eventLogMessage}. Exception={ex}", LogAuditLevel.Warning);
			}
		}

		/// <summary>
		/// Check if resend interval is due.
		/// </summary>
		/// <param name="timeInterval">The especific time interval</param>
		/// <param name="lastSentDateTime">Last time we sent</param>
		/// <returns></returns>
		private bool ResendIntervalDateCheck(TimeInterval timeInterval, DateTime lastSentDateTime)
		{
			// Adds the interval to the last sent time. A week counts as 7 days. An unknown unit
			// adds nothing, so the alarm is due at once. AddMonths and AddYears clamp to the end
			// of a shorter month: one month after the 31st lands on the last day of the next
			// month.
			DateTime dateTime = lastSentDateTime;

			if(timeInterval.Unit == TimeUnit.Seconds)
			{
				dateTime = dateTime.AddSeconds(timeInterval.Quantity);
			}
			else if (timeInterval.Unit == TimeUnit.Minutes)
			{
				dateTime = dateTime.AddMinutes(timeInterval.Quantity);
			}
			else if (timeInterval.Unit == TimeUnit.Hours)
			{
				dateTime = dateTime.AddHours(timeInterval.Quantity);
			}
			else if (timeInterval.Unit == TimeUnit.Days)
			{
				dateTime = dateTime.AddDays(timeInterval.Quantity);
			}
			else if (timeInterval.Unit == TimeUnit.Weeks)
			{
				dateTime = dateTime.AddDays(timeInterval.Quantity*7);
			}
			else if (timeInterval.Unit == TimeUnit.Months)
			{
				dateTime = dateTime.AddMonths(timeInterval.Quantity);
			}
			else if (timeInterval.Unit == TimeUnit.Years)
			{
				dateTime = dateTime.AddYears(timeInterval.Quantity);
			}

			// Compares against UtcNow, which matches the DateTime.UtcNow stamp written by
			// SetSentForAlarmInMonitorView. A time exactly equal to now counts as due.
			if(dateTime <= DateTime.UtcNow)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private ProductStatus GetProductStatus()
		{
			ProductStatus productStatus = new ProductStatus();

			string customerName = this._systemParameterManager.GetByKey(VALRITO.Libraries.Core.SystemParameterKeys.CustomerName).Value;
			string productKey =  this._systemParameterManager.GetByKey(VALRITO.Libraries.Core.SystemParameterKeys.ProductKey).Value;

			// If verification with the first argument fails, it runs again with the second
			// argument, and that result is used whether or not it is valid.
			var serialKey = SerialKeyVerification.VerifyKey(3, customerName, productKey);
			if (serialKey.IsValid == false)
			{
				serialKey = SerialKeyVerification.VerifyKey(1, customerName, productKey);
			}

			// ExpirationDate is set only for trial keys; for any other key it keeps the default of
			// a new ProductStatus.
			productStatus.IsTrial = serialKey.Type == SerialKeyType.Trial;

			if (serialKey.Type == SerialKeyType.Trial)
			{
				productStatus.ExpirationDate = serialKey.ExpirationDate;
			}


			return productStatus;
		}

	}

}
