/*
 * Holds a policy's format and content, mapped from the JSON keys "format" and "value".
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ApiManagementServices
{
    public class PolicyProperties
    {
        [JsonProperty("format")]
        public string Format { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
