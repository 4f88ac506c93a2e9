/*
 * Groups x-axis scale entries under an IScales type.
 */
using VALRITO.Libraries.Models.Generic.Metrics.Options.Scales;
using VALRITO.Models.Generic.Metrics.Options.Scales.xAxesScale;
using System.Collections.Generic;
namespace VALRITO.Models.Generic.Metrics.Options.Scales
{
    public class xAxesScales : IScales
    {
        /// <summary>
        /// Starts null until set; each entry is an IxAxesScale, such as xAxesTimeScale.
        /// </summary>
        public List<IxAxesScale> xAxes { get; set; }
    }
}
