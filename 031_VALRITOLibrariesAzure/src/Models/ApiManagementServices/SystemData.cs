/*
 * Records who created and last modified a resource, and when. The timestamps are plain strings, so
 * they are kept as text and never parsed.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ApiManagementServices
{
    public class SystemData
    {
        [JsonProperty("createdAt")]
        public string CreatedAt { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("createdByType")]
        public string CreatedByType { get; set; }

        [JsonProperty("lastModifiedAt")]
        public string LastModifiedAt { get; set; }

        [JsonProperty("lastModifiedBy")]
        public string LastModifiedBy { get; set; }

        [JsonProperty("lastModifiedByType")]
        public string LastModifiedByType { get; set; }
    }
}
