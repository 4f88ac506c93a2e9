/*
 * Scales with both x and y axis lists, written under the JSON names xAxes and yAxes. Any
 * IXAxesScale or IYAxesScale shape can go in them. Neither list is created here, so each stays
 * null until assigned.
 */
using System.Collections.Generic;
using VALRITO.Libraries.Models.Generic.Metrics.Options.Scales.XAxesScale;
using VALRITO.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.Metrics.Options.Scales
{
    public class XYAxesScales : IScales
    {

        [JsonProperty(PropertyName = "xAxes")]
        public List<IXAxesScale> XAxes { get; set; }

        [JsonProperty(PropertyName = "yAxes")]
        public List<IYAxesScale> YAxes { get; set; }
    }
}
