/*
 * One virtual network rule: the id it refers to, its action, and its state string.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Storage
{
    public class VirtualNetworkRule
    {
        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }
    }
}
