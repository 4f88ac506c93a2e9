/*
 * Holds the settings of a time axis: the unit, the step between ticks, a tooltip format, and one
 * display format object. The display format can be any of the IDisplayFormat shapes.
 */
using VALRITO.Libraries.Models.Generic.Metrics.Options.DisplayFormat;

namespace VALRITO.Libraries.Models.Generic.Metrics.Options.Scales.XAxesScale
{
    public class TimeScale
    {
        public string unit { get; set; }
        public int unitStepSize { get; set; }
        public IDisplayFormat displayFormats { get; set; }
        public string tooltipFormat { get; set; }
    }
}
