/*
 * Bar graph response whose labels are points in time. Each label is stored as whole milliseconds
 * since the Unix epoch, and AddLabel adds one from a DateTime. The constructor creates the label
 * and dataset lists empty, so items can be added right away. GraphType is always Bar.
 */
using VALRITO.Libraries.Models.Generic.Metrics.Interfaces;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Models.Generic.Metrics.Response
{
    public class GraphBarDateTimeResponse : GraphOptionsResponse
    {
        public GraphBarDateTimeResponse() : base()
        {
            this.Labels = new List<double>();
            this.Datasets = new List<IGraphDataSetBar>();
        }

        public List<double> Labels { get; set; }
        public override GraphType GraphType
        {
            get
            {
                return GraphType.Bar;
            }
        }

        public List<IGraphDataSetBar> Datasets { get; set; }

        public void AddLabel(DateTime dateTime)
        {
            this.Labels.Add(DateTimeToUnixTimestamp(dateTime));
        }

        /// <summary>
        /// First drops the millisecond part, then subtracts 1970-01-01 UTC, then floors the total
        /// milliseconds so no sub-millisecond ticks remain. Subtraction ignores DateTimeKind, so a
        /// local time is counted as if it were UTC. For example, 1970-01-01 00:00:01.750 gives
        /// 1000.
        /// </summary>
        private static double DateTimeToUnixTimestamp(DateTime dateTime)
        {
            return Math.Floor((dateTime.AddMilliseconds(-dateTime.Millisecond) - new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc)).TotalMilliseconds);    
        }
    }
}
