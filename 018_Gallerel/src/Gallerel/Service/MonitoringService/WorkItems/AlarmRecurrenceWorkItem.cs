/*
 * Runs a periodic job that, when the serial key is valid, first calls the recurrence syncer and
 * then, at most once an hour, moves recurring user notifications whose end date has passed forward
 * by whole multiples of their first time interval. The two steps sit in separate try blocks, so a
 * failure in the sync is logged and audited but does not stop the notification step. The hourly
 * gate lives in an instance field that starts at construction time, so the first run after the
 * work item is created always does the notification step.
 */
using System;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Service.Contracts;
using Gallerel.Service.MonitoringService.Models;

namespace Gallerel.Service.MonitoringService.WorkItems;

/// <summary>
///     AlarmRecurrence Worker Item.
/// </summary>
internal class AlarmRecurrenceWorkItem : CoreServiceWorkItem
{
    private readonly ExtendedServiceSettings _settings;
    private readonly RecurrenceSyncer _recurrenceSyncer;
    /// <summary>
    /// Starts at construction time so the first Run passes the hourly check; later runs compare
    /// against the value set just before the previous check.
    /// </summary>
    private DateTime NextCheck = DateTime.Now;
    private readonly UserNotificationManager _userNotificationManager;

    /// <summary>
    ///     AlarmRecurrenceWorkItem constructor.
    /// </summary>
    /// <param name="interval">Interval.</param>
    /// <param name="currentUser">Current user.</param>
    /// <param name="settings">Settings.</param>
    internal AlarmRecurrenceWorkItem(double interval, string currentUser, ref IServiceSettings settings)
        : base(interval, currentUser, ref settings)
    {
        WorkItemName = "AlarmRecurrenceWorkItem";
        _settings = (ExtendedServiceSettings)settings;
        _recurrenceSyncer = new RecurrenceSyncer(ref settings, currentUser);
        _userNotificationManager = new UserNotificationManager(settings.ConnectionString, currentUser);
    }

    protected override void Run()
    {
        if (IsSerialKeyValid)
        {
            try
            {
                _recurrenceSyncer.Sync();

            }
            catch (Exception exception)
            {
                var logMessage = WorkItemName + ": There is problem with the Recurrence Run";
                LogError(logMessage, exception);

                auditManager.Save(
                    $"{logMessage}. Exception: {exception}",
                    LogAuditLevel.Error);
            }

            try
            {
                if (DateTime.Now >= NextCheck)
                {
                    // Moved forward before the check runs, so a check that throws is not retried
                    // on every tick but only after the hour has passed.
                    NextCheck = DateTime.Now.AddHours(1);
                    // 2. Get all UserNotifications that has a Recurring setting set and hasn't been moved to their next occurance.
                    CheckRecurringUserNotifications();
                }
            }
            catch (Exception exception)
            {
                var logMessage = WorkItemName + ": An error occurred while moving recurring user notifications";
                LogError(logMessage, exception);

                auditManager.Save(
                    $"{logMessage}. Exception: {exception}",
                    LogAuditLevel.Error);
            }
        }
    }

    private void CheckRecurringUserNotifications()
    {
        // 2. Get all UserNotifications that has a Recurring setting set and hasn't been moved to their next occurance.
        var notifications = _userNotificationManager.GetAllInactiveWithTimeIntervalConfig();
        // Created lazily and shared by every save in one pass, so a pass that moves nothing
        // creates no id and all moves of one pass share the same id.
        Guid? currentCorrelationId = null;

        foreach (var un in notifications)
        {
            if (un.TimeIntervalConfig != null &&
                un.TimeIntervalConfig.TimeIntervals != null &&
                un.TimeIntervalConfig.TimeIntervals.Count > 0)
            {
                // Only the first interval in the list is used, even when more are configured.
                TimeSpan interval = un.TimeIntervalConfig.TimeIntervals[0].ToTimeSpan();
                // Intervals shorter than a whole day are not moved here.
                if (interval.TotalDays >= 1)
                {
                    // Counts how many whole intervals are needed to bring EndDate past the current
                    // UTC time. Example: interval 7 days, EndDate 10 days ago gives 10/7 = 1.43,
                    // ceiling 2. An EndDate now or in the future gives zero or less and is
                    // skipped.
                    double timesForward = Math.Ceiling((double)(DateTime.Now.ToUniversalTime() - un.EndDate).Ticks / interval.Ticks);
                    if (timesForward <= 0)
                    {
                        continue;
                    }
                    // Scales the interval by the count, so the example moves both dates by 14 days
                    // and EndDate lands 4 days ahead.
                    interval = TimeSpan.FromTicks(interval.Ticks * (long)timesForward);

                    // 4. Move UserNotification to next occurance.
                    un.StartDate = un.StartDate.Add(interval);
                    // Start and end move by the same amount, so the notification keeps its length.
                    un.EndDate = un.EndDate.Add(interval);

                    if (!currentCorrelationId.HasValue)
                    {
                        currentCorrelationId = SequentialGuid.NewSequentialGuid();
                    }

                    // Each moved notification is saved at once under the pass's shared correlation
                    // id.
                    _userNotificationManager.Save(un, currentCorrelationId.Value);
                }
                else
                {
                    // Just remove this bad config - can't create recurring notification. Should never happen.
                    un.TimeIntervalConfig = null;
                }
            }
        }
    }
}
