/*
 * Line y axis that controls whether the axis and its scale label show; these are written as
 * display and scaleLabel in JSON. The constructor sets the state. With no label string, both are
 * hidden and the text is empty. With a label string, both are shown with that text.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale
{
    public class LineYAxesLable : IYAxesScale
    {

        public LineYAxesLable()
        {
            this.Display = false;
            // LabelString has an internal setter, so this object initializer, inside the same
            // assembly, is where the label text gets filled.
            this.ScaleLabel = new ScaleLabel
            {
                Display = false,
                LabelString = ""
            };
        }

        public LineYAxesLable(string labelString)
        {
            this.Display = true;
            this.ScaleLabel = new ScaleLabel
            {
                Display = true,
                LabelString = labelString
            };
        }

        [JsonProperty(PropertyName = "display")]
        public bool Display { get; set; }

        [JsonProperty(PropertyName = "scaleLabel")]
        public ScaleLabel ScaleLabel { get; set; }
    }
}
