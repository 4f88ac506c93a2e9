/*
 * One IP network rule: an action string paired with the value it applies to.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Storage
{
    public class IpRule
    {
        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
