/*
 * Wraps a tenant id, which is parsed from its tenantId string into a Guid.
 */
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.Azure.Models.Subscriptions
{
    public class ManagedByTenant
    {
        [JsonProperty("tenantId")]
        public Guid TenantId { get; set; }
    }
}
