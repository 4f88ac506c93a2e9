/*
 * One stored metric reading. It links back to its Metric, records the interval type, the time and
 * an optional time zone id, and keeps the value itself as raw bytes.
 */
using System;

namespace VALRITO.Libraries.Models.Generic.Metrics.Storage
{
    [Serializable]
    public class MetricValue
    {
        public Guid? MetricValueId { get; set; }

        public Metric Metric { get; set; }

        public MetricIntervalTypes MetricIntervalType { get; set; }

        public DateTime DateTime { get; set; }

        public int? TimeZoneId { get; set; }

        public byte[] Value { get; set; }

        public byte[] Timestamp { get; set; }
    }
}
