/*
 * Stored metric definition: a required name of at most 256 characters, its interval and data
 * types, and a byte-array timestamp. Its values are kept in a dictionary keyed by an interval type
 * paired with a zoned time.
 */
using VALRITO.Models.Generic.Base.Time;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Models.Generic.Metrics.Storage
{
    public class Metric
    {
        public int? MetricId { get; set; }

        [Required]
        [StringLength(256)]
        public string Name { get; set; }

        public MetricIntervalTypes MetricIntervalTypes { get; set; }

        public MetricDataTypes MetricDataType { get; set; }

        public byte[] Timestamp { get; set; }

        /// <summary>
        /// The key is a KeyValuePair struct, so two keys match only when both the interval type and
        /// the zoned time are equal.
        /// </summary>
        public Dictionary<KeyValuePair<MetricIntervalTypes, ZonedDateTime>, MetricValue> MetricValues { get; set; }
    }
}
