/*
 * Adds tenant-specific fields to what AzureResource carries: a Guid tenant id, country code,
 * display name, domains, default domain, category and type.
 */
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Azure.Models.Tenants
{
    /// <summary>
    /// The Tenants Link to Azure API References
    /// GET: https://docs.microsoft.com/en-us/rest/api/resources/tenants/list
    /// </summary>
    public class Tenant : AzureResource
    {
        /// <summary>
        /// A tenantId string that is not a valid Guid makes deserialization fail, rather than
        /// giving a default value.
        /// </summary>
        [JsonProperty("tenantId")]
        public Guid TenantId { get; set; }

        [JsonProperty("countryCode")]
        public string CountryCode { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// The attribute names the key with a capital D; Json.NET still matches it without regard
        /// to case when reading, but writes it as Domains.
        /// </summary>
        [JsonProperty("Domains")]
        public List<string> Domains { get; set; }

        [JsonProperty("tenantCategory")]
        public string TenantCategory { get; set; }

        [JsonProperty("defaultDomain")]
        public string DefaultDomain { get; set; }

        [JsonProperty("tenantType")]
        public string TenantType { get; set; }
    }
}
