/*
 * Line graph response whose labels are points in time. Each label is stored as whole milliseconds
 * since the Unix epoch, and AddLabel adds one from a DateTime. Line datasets sit alongside the
 * labels. The constructor creates both lists empty. GraphType is always Line.
 */
using VALRITO.Libraries.Models.Generic.Metrics.Interfaces;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Models.Generic.Metrics.Response
{
    public class GraphLineResponse : GraphOptionsResponse
    {
        public GraphLineResponse() : base()
        {
            this.Labels = new List<double>();
            this.Datasets = new List<IGraphDataSetLine>();
        }
       
        public List<double> Labels { get; set; }
        public override GraphType GraphType
        {
            get
            {
                return GraphType.Line;
            }
        }

        public List<IGraphDataSetLine> Datasets { get; set; }

        public void AddLabel(DateTime dateTime)
        {
            this.Labels.Add(DateTimeToUnixTimestamp(dateTime));
        }

        /// <summary>
        /// First drops milliseconds, then measures from 1970-01-01 UTC and floors. DateTimeKind is
        /// ignored, so local times count as UTC. For example, 1970-01-01 00:01:00.400 gives 60000.
        /// </summary>
        private static double DateTimeToUnixTimestamp(DateTime dateTime)
        {
            return Math.Floor((dateTime.AddMilliseconds(-dateTime.Millisecond) - new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc)).TotalMilliseconds);    
        }
    }
}
