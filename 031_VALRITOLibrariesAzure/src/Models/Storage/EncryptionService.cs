/*
 * One service's encryption state: whether it is on, its key type, and when it was last enabled,
 * kept as a raw string.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Storage
{
    public class EncryptionService
    {
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("keyType")]
        public string KeyType { get; set; }

        [JsonProperty("lastEnabledTime")]
        public string LastEnabledTime { get; set; }
    }
}
