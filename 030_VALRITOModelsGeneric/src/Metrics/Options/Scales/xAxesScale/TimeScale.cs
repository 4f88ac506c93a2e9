/*
 * Plain settings for a time axis: unit, step size, display formats and tooltip format, with no
 * logic.
 */
using VALRITO.Libraries.Models.Generic.Metrics.Options.DisplayFormat;
namespace VALRITO.Models.Generic.Metrics.Options.Scales.xAxesScale
{
    public class TimeScale
    {
        public string unit { get; set; }
        public int unitStepSize { get; set; }
        public IDisplayFormat displayFormats { get; set; }
        public string tooltipFormat { get; set; }
    }
}
