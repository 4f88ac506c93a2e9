/*
 * Subscription details read from a subscription's JSON "properties" object, added to what
 * BaseProperties supplies. All date fields are plain strings, so they are kept as text and never
 * parsed or checked as dates. The primary and secondary keys can come in here as well as through
 * SubscriptionKeysContract.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ApiManagementServices
{
    public class SubscriptionProperties : BaseProperties
    {
        [JsonProperty("allowTracing")]
        public bool AllowTracing { get; set; }

        [JsonProperty("createdDate")]
        public string CreatedDate { get; set; }

        [JsonProperty("endDate")]
        public string EndDate { get; set; }

        [JsonProperty("expirationDate")]
        public string ExpirationDate { get; set; }

        [JsonProperty("notificationDate")]
        public string NotificationDate { get; set; }

        [JsonProperty("ownerId")]
        public string OwnerId { get; set; }

        [JsonProperty("primaryKey")]
        public string PrimaryKey { get; set; }

        [JsonProperty("scope")]
        public string Scope { get; set; }

        [JsonProperty("secondaryKey")]
        public string SecondaryKey { get; set; }

        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("stateComment")]
        public string StateComment { get; set; }
    }
}
