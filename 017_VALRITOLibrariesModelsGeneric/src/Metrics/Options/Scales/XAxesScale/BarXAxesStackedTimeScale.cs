/*
 * Time x axis, always typed "time", that also carries a stacked flag.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Options.Scales.XAxesScale
{
    public class BarXAxesStackedTimeScale : XAxesTimeScale
    {
        public bool stacked { get; set; }
    }
}
