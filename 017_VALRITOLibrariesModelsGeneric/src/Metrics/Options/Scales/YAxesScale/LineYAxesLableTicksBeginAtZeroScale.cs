/*
 * Labeled line y axis that adds a ticks object, written as ticks in JSON, which always reports
 * beginAtZero as true. Both constructors only pass through to the base, so the label shows only
 * when a label string is given.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale
{
    public class LineYAxesLableTicksBeginAtZeroScale :LineYAxesLable
    {
        public LineYAxesLableTicksBeginAtZeroScale() : base()
        {
        }

        public LineYAxesLableTicksBeginAtZeroScale(string labelString) : base(labelString)
        {
        }

        [JsonProperty(PropertyName = "ticks")]
        public object Ticks
        {
            get
            {
                return new
                {
                    beginAtZero = true
                };
            }
        }
    }
}
