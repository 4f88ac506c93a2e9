/*
 * Holds one graph request: which kind of graph, its options, and the list of resources to chart.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Models.Generic.Metrics.Control
{
    public class GraphAction
    {
        public GraphType GraphType { get; set; }

        public GraphOptions Options { get; set; }

        public List<ControlResource> Resources { get; set; }
    }
}
