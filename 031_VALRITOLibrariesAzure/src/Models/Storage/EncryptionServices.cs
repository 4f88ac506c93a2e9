/*
 * Groups the encryption state of the blob, file, queue and table services; each is an
 * EncryptionService, and any service the JSON leaves out is null.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Storage
{
    public class EncryptionServices
    {
        [JsonProperty("blob")]
        public EncryptionService Blob { get; set; }

        [JsonProperty("file")]
        public EncryptionService File { get; set; }

        [JsonProperty("queue")]
        public EncryptionService Queue { get; set; }

        [JsonProperty("table")]
        public EncryptionService Table { get; set; }
    }
}
