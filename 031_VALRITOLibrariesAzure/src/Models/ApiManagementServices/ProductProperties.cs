/*
 * Product settings read from a product's JSON "properties" object, added to what BaseProperties
 * supplies.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ApiManagementServices
{
    public class ProductProperties : BaseProperties
    {
        [JsonProperty("approvalRequired")]
        public bool ApprovalRequired { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("subscriptionRequired")]
        public bool SubscriptionRequired { get; set; }

        /// <summary>
        /// Ignore only skips a JSON null on read, so the int stays 0. An int is never null, so the
        /// value is always written.
        /// </summary>
        [JsonProperty("subscriptionsLimit", NullValueHandling = NullValueHandling.Ignore)]
        public int SubscriptionsLimit { get; set; }

        [JsonProperty("terms")]
        public string Terms { get; set; }
    }
}
