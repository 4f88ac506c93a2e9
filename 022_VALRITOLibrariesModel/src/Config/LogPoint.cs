/*
 * A serializable log point that ties an end point and a message type to metrics, a seen count with
 * first and last seen times, and optional retention days for events, bodies and context.
 * OverrideDaysToKeep is a separate flag alongside those nullable day counts. It reports LogPointId
 * as its item id.
 */
using System;
using System.Collections.Generic;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("LogPointId")]
    public class LogPoint : ConfigCreatedChangedItem
    {
        public int? LogPointId { get; set; }
        public EndPoint EndPoint { get; set; }
        public MessageType MessageType { get; set; }
        public List<Metric> Metrics { get; set; }
        public long Count { get; set; }
        public DateTime? FirstSeen { get; set; }
        public DateTime? LastSeen { get; set; }

        public bool OverrideDaysToKeep { get; set; }

        public int? DaysToKeepEvents { get; set; }

        public int? DaysToKeepBodies { get; set; }

        public int? DaysToKeepContext { get; set; }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.LogPoint;
        }

        public override int? GetItemId()
        {
            return LogPointId;
        }
    }
}
