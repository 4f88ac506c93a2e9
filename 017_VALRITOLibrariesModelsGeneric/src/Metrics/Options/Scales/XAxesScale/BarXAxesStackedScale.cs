/*
 * X axis scale that carries nothing but a stacked flag, false unless set.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Options.Scales.XAxesScale
{
    public class BarXAxesStackedScale : IXAxesScale
    {
        public bool stacked { get; set; }
    }
}
