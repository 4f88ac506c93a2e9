/*
 * Describes one subscription with its identifiers, display name, state, policies, authorization
 * source and managing tenants.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VALRITO.Libraries.Azure.Models.Subscriptions
{
    public class Subscription
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("subscriptionId")]
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Kept as a string here, while ManagedByTenant and Tenant parse tenant ids into Guid, so
        /// convert before comparing across these types.
        /// </summary>
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("subscriptionPolicies")]
        public SubscriptionPolicies SubscriptionPolicies { get; set; }

        [JsonProperty("authorizationSource")]
        public string AuthorizationSource { get; set; }

        [JsonProperty("managedByTenants")]
        public List<ManagedByTenant> ManagedByTenants { get; set; }
    }
}
