/*
 * Adds a chart options object, of any IGraphOptions shape, to the named and typed graph response.
 */
using VALRITO.Libraries.Models.Generic.Metrics.Interfaces;

namespace VALRITO.Libraries.Models.Generic.Metrics.Interfaces
{
    public abstract class GraphOptionsResponse : GraphResponse
    {
        public IGraphOptions Options { get; set; }
    }
}
