/*
 * Base of every graph response. Each subclass reports its kind by overriding the read-only
 * GraphType, and all of them share a settable Name.
 */
using VALRITO.Libraries.Models.Generic.Metrics;

namespace VALRITO.Libraries.Models.Generic.Metrics.Interfaces
{
    public abstract class GraphResponse : IGraphResponse
    {
        public abstract GraphType GraphType { get; }

        public string Name { get; set; }
    }
}
