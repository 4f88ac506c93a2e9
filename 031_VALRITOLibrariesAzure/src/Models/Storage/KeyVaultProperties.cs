/*
 * Identifies the Key Vault key used for encryption by name, vault address and version, with the
 * current versioned identifier and the last rotation time kept as strings.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Storage
{
    public class KeyVaultProperties
    {
        [JsonProperty("currentVersionedKeyIdentifier")]
        public string CurrentVersionedKeyIdentifier { get; set; }

        [JsonProperty("keyname")]
        public string KeyName { get; set; }

        [JsonProperty("keyvaulturi")]
        public string KeyVaultUri { get; set; }

        [JsonProperty("keyversion")]
        public string keyversion { get; set; }

        [JsonProperty("lastKeyRotationTimestamp")]
        public string LastKeyRotationTimestamp { get; set; }
    }
}
