/*
 * Bar graph response with plain text labels and a list of bar datasets. The constructor creates
 * both lists empty. GraphType is always Bar.
 */
using VALRITO.Libraries.Models.Generic.Metrics.Interfaces;
using System.Collections.Generic;

namespace VALRITO.Libraries.Models.Generic.Metrics.Response
{
    public class GraphBarResponse : GraphOptionsResponse
    {
        public GraphBarResponse() : base()
        {
            this.Labels= new List<string>();
            this.Datasets = new List<IGraphDataSetBar>();
        }
                
        /// <summary>
        /// Labels line up with the data lists by position: the n-th label names the n-th value in
        /// each dataset.
        /// </summary>
        public List<string> Labels { get; set; }
                
        public override GraphType GraphType
        {
            get
            {
                return GraphType.Bar;
            }
        }

        public List<IGraphDataSetBar> Datasets { get; set; }

    }
}
