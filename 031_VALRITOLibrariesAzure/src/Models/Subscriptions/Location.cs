/*
 * Describes one region with identifiers, display names and nested metadata; all keys are
 * camelCase, and a missing metadata object leaves Metadata null.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Subscriptions
{
    public class Location
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("regionalDisplayName")]
        public string RegionalDisplayName { get; set; }

        [JsonProperty("metadata")]
        public LocationMetadata Metadata { get; set; }
    }
}
