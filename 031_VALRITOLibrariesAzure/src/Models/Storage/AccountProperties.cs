/*
 * Mirrors a storage account's properties object: network rules, encryption settings, endpoints,
 * provisioning state and location fields, with each nested type matching one JSON sub-object.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Azure.Models.Storage
{
    public class AccountProperties
    {
        /// <summary>
        /// Null, not empty, when the JSON leaves out the key, so check for null before iterating.
        /// </summary>
        [JsonProperty("privateEndpointConnections")]
        public List<PrivateEndpointConnection> PrivateEndpointConnections { get; set; }

        [JsonProperty("minimumTlsVersion")]
        public string MinimumTlsVersion { get; set; }

        /// <summary>
        /// Booleans default to false when absent, so a missing flag reads the same as an explicit
        /// false.
        /// </summary>
        [JsonProperty("allowBlobPublicAccess")]
        public bool AllowBlobPublicAccess { get; set; }

        [JsonProperty("networkAcls")]
        public NetworkAcls NetworkAcls { get; set; }

        [JsonProperty("supportsHttpsTrafficOnly")]
        public bool SupportsHttpsTrafficOnly { get; set; }

        [JsonProperty("encryption")]
        public Encryption Encryption { get; set; }

        [JsonProperty("accessTier")]
        public string AccessTier { get; set; }

        [JsonProperty("provisioningState")]
        public string ProvisioningState { get; set; }

        /// <summary>
        /// Parsed to DateTime, unlike most timestamps in these models, which stay strings.
        /// </summary>
        [JsonProperty("creationTime")]
        public DateTime CreationTime { get; set; }

        [JsonProperty("primaryEndpoints")]
        public Endpoints PrimaryEndpoints { get; set; }

        [JsonProperty("primaryLocation")]
        public string PrimaryLocation { get; set; }

        [JsonProperty("statusOfPrimary")]
        public string StatusOfPrimary { get; set; }
    }
}
