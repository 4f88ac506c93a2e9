/*
 * Holds a subscription's location placement, quota and spending limit settings, all as raw strings
 * with no parsing or validation.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Subscriptions
{
    public class SubscriptionPolicies
    {
        [JsonProperty("locationPlacementId")]
        public string LocationPlacementId { get; set; }

        [JsonProperty("quotaId")]
        public string QuotaId { get; set; }

        [JsonProperty("spendingLimit")]
        public string SpendingLimit { get; set; }
    }
}
