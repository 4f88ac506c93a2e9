/*
 * Labeled line y axis with zero-based ticks and a stacked flag, false unless set. Both
 * constructors pass straight through to the base.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale
{
    public class LineYAxesStackedLableTicksBeginAtZeroScale : LineYAxesLableTicksBeginAtZeroScale
    {
        public LineYAxesStackedLableTicksBeginAtZeroScale() : base()
        {
        }

        public LineYAxesStackedLableTicksBeginAtZeroScale(string labelString) : base(labelString)
        {
        }

        public bool stacked { get; set; }
    }
}
