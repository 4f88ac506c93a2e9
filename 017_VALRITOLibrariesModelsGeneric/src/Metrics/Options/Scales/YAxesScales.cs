/*
 * Scales with y axes only. The list is written under the JSON name yAxes, and it stays null until
 * someone assigns it.
 */
using VALRITO.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.Metrics.Options.Scales
{
    public class YAxesScales : IScales
    {
        [JsonProperty(PropertyName = "yAxes")]
        public List<IYAxesScale> YAxes { get; set; }
    }
}
