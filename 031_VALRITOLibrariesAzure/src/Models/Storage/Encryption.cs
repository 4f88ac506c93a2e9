/*
 * Describes how a storage account encrypts data: the key source, optional Key Vault key details,
 * an infrastructure flag and the state of each service.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Storage
{
    public class Encryption
    {
        [JsonProperty("keySource")]
        public string KeySource { get; set; }

        /// <summary>
        /// Mapped from the all-lowercase key keyvaultproperties, and null when the JSON has none.
        /// </summary>
        [JsonProperty("keyvaultproperties")]
        public KeyVaultProperties KeyVaultProperties { get; set; }

        [JsonProperty("requireInfrastructureEncryption")]
        public bool RequireInfrastructureEncryption { get; set; }

        [JsonProperty("services")]
        public EncryptionServices Services { get; set; }
    }
}
