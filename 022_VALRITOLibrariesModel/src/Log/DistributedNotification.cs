/*
 * Record of a sent notification with its type, status, log text and optional links to an alarm, a
 * monitor view and a correlation id. It reports its id and item type through the LogCreatedItem
 * overrides.
 */
using System;
using VALRITO.Libraries.Model.Log.Interfaces;
using VALRITO.Libraries.Model.Log.Types;

namespace VALRITO.Libraries.Model.Log
{
    /// <summary>
    /// A notification that was sent out, e.g. for an alarm on a monitor view.
    /// </summary>
    [Serializable]
    public class DistributedNotification : LogCreatedItem
    {
        public Guid DistributedNotificationId { get; set; }
        public NotificationType NotificationType { get; set; }
        /// <summary>
        /// Either link may be null, as the record may refer to an alarm, a monitor view, both or
        /// neither.
        /// </summary>
        public int? AlarmId { get; set; }
        public int? MonitorViewId { get; set; }
        public DateTimeOffset LogDateTime { get; set; }
        public NotificationStatusCode StatusCode { get; set; }
        public string LogText { get; set; }
        public Guid? CorrelationId { get; set; }

        /// <summary>
        /// Returns DistributedNotificationId, which is never null because the Guid is non-nullable.
        /// </summary>
        public override Guid? GetItemId()
        {
            return DistributedNotificationId;
        }

        public override LogItemTypes GetLogItemType()
        {
            return LogItemTypes.DistributedNotification;
        }
    }
}
