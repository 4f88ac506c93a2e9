/*
 * Holds a content hash as its algorithm name and hash value, both plain strings read from JSON.
 */
namespace VALRITO.Libraries.Azure.Models.LogicApps.Common
{
    using Newtonsoft.Json;

    public class ContentHash
    {
        [JsonProperty(PropertyName = "algorithm")]
        public string Algorithm { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }
}
