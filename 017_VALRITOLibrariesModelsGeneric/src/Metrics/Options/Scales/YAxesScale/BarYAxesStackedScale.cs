/*
 * Y axis scale that carries nothing but a stacked flag, false unless set.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale
{
    public class BarYAxesStackedScale : IYAxesScale
    {
        public bool stacked { get; set; }
    }
}
