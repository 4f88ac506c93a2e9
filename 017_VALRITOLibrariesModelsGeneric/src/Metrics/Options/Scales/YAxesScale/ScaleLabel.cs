/*
 * Holds axis label text and whether it shows, written as labelString and display. The text can
 * only be set within this assembly.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale
{
    public class ScaleLabel
    {

        [JsonProperty(PropertyName = "labelString")]
        public string LabelString { get; internal set; }

        [JsonProperty(PropertyName = "display")]
        public bool Display { get; set; }
    }
}
