/*
 * Scales with x axes only. The list is written under the JSON name xAxes, and it stays null until
 * someone assigns it.
 */
using VALRITO.Libraries.Models.Generic.Metrics.Options.Scales.XAxesScale;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.Metrics.Options.Scales
{
    public class XAxesScales : IScales
    {

        [JsonProperty(PropertyName = "xAxes")]
        public List<IXAxesScale> XAxes { get; set; }
    }
}
