/*
 * Holds a named metric whose stored fields are its id and name, while the interval type, data type
 * and value dictionary live in memory only. MetricValues maps an interval type paired with a time
 * to the value recorded for that slot.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("MetricId")]
    public class Metric : ConfigCreatedChangedItem
    {
        public int? MetricId { get; set; }

        [Required]
        [StringLength(256)]
        public string Name { get; set; }

        #region Memory Only

        public MetricIntervalTypes MetricIntervalTypes { get; set; }
        public MetricDataTypes MetricDataType { get; set; }
        /// <summary>
        /// Keys compare by both interval and DateTime, so two intervals starting at the same time
        /// stay distinct.
        /// </summary>
        public ConcurrentDictionary<KeyValuePair<MetricIntervalTypes, DateTime>, MetricValue> MetricValues { get; set; }

        #endregion

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Metric;
        }

        public override int? GetItemId()
		{
			return this.MetricId;
		}

    }
}
