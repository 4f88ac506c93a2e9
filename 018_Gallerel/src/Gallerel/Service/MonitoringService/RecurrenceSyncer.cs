/*
 * Resends alarms for monitor views whose status has not changed since the last send, once a
 * per-status interval has elapsed. Sync loads the views that have recurrence set, skips any view
 * referenced by a user notification, works out each view's worst resource status and keeps only
 * the resources at that status. For each recurrence-enabled alarm it reloads the alarm and reads
 * the alarm-and-view recurrence. It calls ExecuteAlarm when the last sent status equals the
 * current one and ResendIntervalDateCheck says the interval has passed. ExecuteAlarm sends through
 * the matching loaded plugin, saves history and records the new send time and status, which the
 * next check reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Common.ProductSecurity;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Models.Generic.ProductSecurity;
using VALRITO.Libraries.Plugins.Core.Alarms;
using VALRITO.Libraries.Plugins.Core.Alarms.Interfaces;
using log4net;
using Gallerel.Service.MonitoringService.Helpers;
using Gallerel.Service.MonitoringService.Models;
using AlarmObject = VALRITO.Libraries.Plugins.Core.Alarms.AlarmObject;

namespace Gallerel.Service.MonitoringService;

public class RecurrenceSyncer
{
    private static readonly ILog _log = LogManager.GetLogger("RecurrenceSyncer");

    private readonly AlarmManager _alarmManager;
    private readonly DistributedNotificationManager _distributedNotificationManager;
    protected readonly AuditManager _auditManager;
    private readonly SystemParameterManager _systemParameterManager;
    private readonly MonitorViewManager _monitorViewManager;
    private readonly ResourceManager _resourceManager;
    private readonly UserNotificationManager _userNotificationManager;
    private readonly StylesheetManager _stylesheetManager;
    private readonly ExtendedServiceSettings _settings;

    public RecurrenceSyncer(ref VALRITO.Libraries.Service.Contracts.IServiceSettings settings, string currentUser)
    {
        // Throws InvalidCastException unless the settings are an ExtendedServiceSettings;
        // ExecuteAlarm searches its AlarmPlugins list.
        _settings = (ExtendedServiceSettings) settings;
        _systemParameterManager = new SystemParameterManager(settings.ConnectionString, currentUser);
        _alarmManager = new AlarmManager(settings.ConnectionString, currentUser);
        _distributedNotificationManager = new DistributedNotificationManager(settings.ConnectionString, currentUser);
        _auditManager = new AuditManager(settings.ConnectionString, currentUser);
        _monitorViewManager = new MonitorViewManager(settings.ConnectionString, currentUser);
        _resourceManager = new ResourceManager(settings.ConnectionString, currentUser);
        _stylesheetManager = new StylesheetManager(settings.ConnectionString, currentUser);
        _userNotificationManager = new UserNotificationManager(settings.ConnectionString, currentUser);
    }

    /// <summary>
    /// Picks the interval for the status last sent, e.g. WARNING gives WarningTimeInterval; any
    /// other status yields null and Sync then sends nothing for that alarm.
    /// </summary>
    private TimeInterval GetTimeInterval(AlarmRecurrence r)
    {
        if (r.LastSentStatusCode == MonitorStatusCode.OK)
            return r.OkTimeInterval;
        if (r.LastSentStatusCode == MonitorStatusCode.WARNING)
            return r.WarningTimeInterval;
        if (r.LastSentStatusCode == MonitorStatusCode.ERROR)
            return r.ErrorTimeInterval;
        if (r.LastSentStatusCode == MonitorStatusCode.CONNECTION_ERROR)
            return r.ConnectionErrorTimeInterval;
        if (r.LastSentStatusCode == MonitorStatusCode.UNAVAILABLE)
            return r.UnavailableTimeInterval;
        return null;
    }


    /// <summary>
    /// Returns true even when the catch runs; a failure anywhere in the loop is logged and ends the
    /// whole pass, while failures inside ExecuteAlarm are caught there and the loop goes on.
    /// </summary>
    public bool Sync()
    {
        try
        {
            // Get all monitor views that are avaible for recurrence (Set recurrences with status)
            // Also get all monitor views that are in userNotifications so we don't need to check
            // monitorView twice!!! Save for later performance!!!


            List<MonitorView> monitorViews = _monitorViewManager.GetMonitorViewsByRecurrence();


            // With no views, the user-notification lookup is skipped.
            if (monitorViews.Count > 0)
            {
                // Ids of loaded views that any user notification refers to; Distinct is needed
                // because ToDictionary throws on a repeated key when one view sits in several
                // notifications.
                var mvIsIndUserNotifications = _userNotificationManager.GetByMonitorViewIds(monitorViews.Select(mv => mv.MonitorViewId.Value).ToList()).SelectMany(a => a.MonitorViews)
                                                                       .Where(mv => mv.MonitorViewId.HasValue).Select(mv => mv.MonitorViewId.Value).Distinct().ToDictionary(mvId => mvId, _ => true);

                foreach (MonitorView monitorView in monitorViews)
                {
                    // A view referenced by a user notification gets no recurrence sends here.
                    if (!mvIsIndUserNotifications.ContainsKey(monitorView.MonitorViewId.Value))
                    {
                        if (monitorView.Alarms.Count != 0)
                        {
                            if (monitorView.Alarms.Any(a => a.AllowRecurrence))
                            {
                                // Starts at OK and rises to the highest ExpectedStatusCode by the
                                // enum's order; a view with no resources stays OK.
                                MonitorStatusCode monitorStatusNow = MonitorStatusCode.OK;

                                // Get the correct status count to send correct alarm. Need to set status before getting resources
                                List<Resource> resourcesAll =
                                                _resourceManager.GetAllByMessageViewId(monitorView.MonitorViewId.Value).ToList();
                                foreach (Resource resource in resourcesAll)
                                {
                                    if (resource.ExpectedStatusCode > monitorStatusNow)
                                    {
                                        monitorStatusNow = resource.ExpectedStatusCode;
                                    }
                                }

                                // Set before the alarm loop, which compares it with each
                                // recurrence's LastSentStatusCode.
                                monitorView.StatusCode = monitorStatusNow;

                                // Get all resources and set count on them
                                // two for loops, one for resources getting all not just count, and then because the current way of setting status...
                                monitorView.Resources = resourcesAll.Where(r => r.ExpectedStatusCode == monitorStatusNow).ToList();


                                foreach (Alarm alarm in monitorView.Alarms)
                                {
                                    if (alarm.AllowRecurrence)
                                    {
                                        // The alarm is reloaded by id, but SpecificOptions and
                                        // SpecificStylesheetId are copied from the view's own
                                        // alarm entry so that view-level settings reach
                                        // ExecuteAlarm.
                                        var a = _alarmManager.GetById(alarm.AlarmId.Value);
                                        a.SpecificOptions = alarm.SpecificOptions;
                                        a.SpecificStylesheetId = alarm.SpecificStylesheetId;

                                        // Recurrence is stored per alarm and view pair; a null or
                                        // temporarily disabled recurrence means no resend.
                                        a.Recurrence = _alarmManager.GetRecurrenceForAlarmInMonitorView(a.AlarmId.Value, monitorView.MonitorViewId.Value);

                                        if (a.Recurrence != null && !a.Recurrence.TemporarilyDisableRecurrence)
                                        {
                                            // Only an unchanged status is resent; when the status
                                            // differs from the last sent one, this code sends
                                            // nothing.
                                            if (a.Recurrence.LastSentStatusCode == monitorView.StatusCode)
                                            {
                                                var timeInterval = GetTimeInterval(a.Recurrence);
                                                if (timeInterval != null)
                                                {
                                                    if (ResendIntervalDateCheck(timeInterval, a.Recurrence.LastSent))
                                                    {
                                                        ExecuteAlarm(monitorView, a);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _log.Error("There is a problem with the Sync() operation.", ex);
        }
        return true;
    }


    private void ExecuteAlarm(MonitorView monitorView, Alarm alarm)
    {
        // Version, environment and customer are read on every call, and GetProductStatus reads the
        // customer name again.
        var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        var environment = _systemParameterManager.GetByKey(SystemParameterKeys.EnvironmentName).Value;
        var customer = _systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value;
        var status = GetProductStatus();

        // If no loaded plugin matches the alarm id, the alarm is logged and skipped so the
        // remaining views and alarms are still processed.
        var alarmPlugin = _settings.AlarmPlugins.Where(ap => ap.AlarmPluginId == alarm.AlarmId).FirstOrDefault();
        if (alarmPlugin == null)
        {
            _log.Error(string.Format("No loaded alarm plugin matches AlarmId={0}.", alarm.AlarmId));
            return;
        }

        // Passed to SaveHistory as the id of this send.
        Guid messageId = SequentialGuid.NewSequentialGuid();

        try
        {
            _log.Debug(string.Format("Executing alarm for Alarm Plugin with Id={0}.", alarmPlugin.AlarmPluginId));
            _log.Debug(string.Format("Number of resources '{0}', Environment '{1}', Customer '{2}', Version '{3}'.", monitorView.Resources.Count, environment, customer, version));

            // The alarm object covers only this view and the worst-status resources chosen in
            // Sync.
            AlarmObject alarmObject = AlarmConvertModelContractHelper.CreateAlarmObject(new List<MonitorView> { monitorView }, monitorView.Resources.ToList(), environment, customer, version, _settings);

            if (alarmObject != null)
            {
                // Marks the object as a recurring resend and attaches the trial status from
                // GetProductStatus.
                alarmObject.IsRecurring = true;
                alarmObject.ProductStatus = status;

                Stylesheet stylesheet = null;

                // Without UsingStylesheet the stylesheet stays null; otherwise a view-specific
                // stylesheet id takes precedence over the alarm's own stylesheet.
                if (alarm.UsingStylesheet)
                {
                    if (alarm.SpecificStylesheetId.HasValue)
                    {
                        stylesheet = _stylesheetManager.GetById(alarm.SpecificStylesheetId.Value);
                    }
                    else
                    {
                        stylesheet = alarm.Stylesheet;
                    }
                }

                var distribution = DistributeAlarmHelper.SendAlarm(alarmPlugin, alarm, alarmObject, DistributeAlarmHelper.CreateLightStylesheet(stylesheet));

                // History and the sent record are written before the distribution's exception is
                // checked, so a send that reported an exception still moves LastSent forward and
                // the next resend waits a full interval.
                DistributeAlarmHelper.SaveHistory(_distributedNotificationManager,
                                                  distribution,
                                                  monitorView, alarm,
                                                  messageId);

                // The time is UTC, matching the UtcNow comparison in ResendIntervalDateCheck; a
                // view with no status is recorded as OK.
                _alarmManager.SetSentForAlarmInMonitorView(alarm.AlarmId.Value,
                                                           monitorView.MonitorViewId.Value,
                                                           monitorView.StatusCode.HasValue ? monitorView.StatusCode.Value : MonitorStatusCode.OK,
                                                           DateTime.UtcNow);


                // Rethrown into the catch below so that it is logged and audited like any other
                // failure.
                if (distribution != null && distribution.Exception != null)
                {
                    throw distribution.Exception;
                }
            }
            else
                throw new InvalidDataException("AlarmObject is null...");
        }
        catch (Exception ex)
        {
            // Errors are logged and audited but not rethrown, so Sync moves on to the next alarm.
            string msg = string.Format("Alarm plugin failed to Execute the alarm. AlarmId={0}", alarmPlugin.AlarmPluginId);
            _log.Error(msg, ex);
            _auditManager.Save(string.Format("{0}. Exception={1}", msg, ex), LogAuditLevel.Error);
        }
    }

    /// <summary>
    /// Adds Quantity in the given unit to the last send time and returns true once that moment is
    /// at or before UtcNow, e.g. last sent at 10:00 UTC with 15 Minutes is due from 10:15 on. Weeks
    /// count as 7 days, and AddMonths clamps to the month's end (31 January plus one month gives 28
    /// or 29 February). An unmatched unit adds nothing, so the alarm is due at once.
    /// </summary>
    private bool ResendIntervalDateCheck(TimeInterval timeInterval, DateTime lastSentDateTime)
    {
        var dateTime = lastSentDateTime;

        if (timeInterval.Unit == TimeUnit.Seconds)
            dateTime = dateTime.AddSeconds(timeInterval.Quantity);
        else if (timeInterval.Unit == TimeUnit.Minutes)
            dateTime = dateTime.AddMinutes(timeInterval.Quantity);
        else if (timeInterval.Unit == TimeUnit.Hours)
            dateTime = dateTime.AddHours(timeInterval.Quantity);
        else if (timeInterval.Unit == TimeUnit.Days)
            dateTime = dateTime.AddDays(timeInterval.Quantity);
        else if (timeInterval.Unit == TimeUnit.Weeks)
            dateTime = dateTime.AddDays(timeInterval.Quantity * 7);
        else if (timeInterval.Unit == TimeUnit.Months)
            dateTime = dateTime.AddMonths(timeInterval.Quantity);
        else if (timeInterval.Unit == TimeUnit.Years)
            dateTime = dateTime.AddYears(timeInterval.Quantity);

        if (dateTime <= DateTime.UtcNow)
            return true;
        return false;
    }

    /// <summary>
    /// Verifies the product key against the customer name with argument 3 and, if that result is
    /// not valid, again with 1; the expiration date is set only for trial keys and otherwise keeps
    /// its default.
    /// </summary>
    private ProductStatus GetProductStatus()
    {
        var p = new ProductStatus();

        var customerName = _systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value;
        var productKey = _systemParameterManager.GetByKey(SystemParameterKeys.ProductKey).Value;

        var serialKey = SerialKeyVerification.VerifyKey(3, customerName, productKey);

        if (!serialKey.IsValid)
            serialKey = SerialKeyVerification.VerifyKey(1, customerName, productKey);

        p.IsTrial = serialKey.Type == SerialKeyType.Trial;

        if (serialKey.Type == SerialKeyType.Trial)
            p.ExpirationDate = serialKey.ExpirationDate;


        return p;
    }
}
