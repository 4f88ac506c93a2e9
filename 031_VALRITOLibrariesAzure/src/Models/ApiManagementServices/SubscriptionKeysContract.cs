/*
 * Holds a subscription's primary and secondary key strings from the JSON "primaryKey" and
 * "secondaryKey".
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ApiManagementServices
{
    public class SubscriptionKeysContract
    {
        [JsonProperty("primaryKey")]
        public string PrimaryKey { get; set; }

        [JsonProperty("secondaryKey")]
        public string SecondaryKey { get; set; }
    }
}
