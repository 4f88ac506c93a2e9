/*
 * Names a paired region by id and name within the location metadata.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Subscriptions
{
    public class LocationPairedRegion
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
