/*
 * Graph options holding a single scales object, which can be any of the IScales shapes.
 */
using VALRITO.Libraries.Models.Generic.Metrics.Interfaces;
using VALRITO.Libraries.Models.Generic.Metrics.Options.Scales;

namespace VALRITO.Libraries.Models.Generic.Metrics.Options
{
    public class ScalesOptions : IGraphOptions
    {
        public IScales scales { get; set; }
    }
}
