using System;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log.Interfaces;
using VALRITO.Libraries.Model.Log.Types;

namespace VALRITO.Libraries.Model.Log
{
    /// <summary>
    /// A logged state of a monitored resource.
    /// </summary>
    [Serializable]
    public class MonitorEvent : LogCreatedItem
    {
        public Guid MonitorEventId { get; set; }
        public DateTimeOffset LogDateTime { get; set; }
        public Resource Resource { get; set; }
        public MonitorStatusCode StatusCode { get; set; }

        /// <summary>
        /// Null when the status was the expected one.
        /// </summary>
        public MonitorStatusCode? ExpectedStatusCode { get; set; }
        public int ErrorCode { get; set; }
        public string LogText { get; set; }

        public override Guid? GetItemId()
        {
            return MonitorEventId;
        }

        public override LogItemTypes GetLogItemType()
        {
            return LogItemTypes.MonitorEvent;
        }
    }

    /// <summary>
    /// The monitor events of one resource within a time span, with the last event before it and
    /// the first after it.
    /// </summary>
    [Serializable]
    public class MonitorEventInTimeSpan
    {
        public Resource Resource { get; set; }
        public List<MonitorEvent> List { get; set; }
        public MonitorEvent Previous { get; set; }
        public MonitorEvent Next { get; set; }
    }
}
