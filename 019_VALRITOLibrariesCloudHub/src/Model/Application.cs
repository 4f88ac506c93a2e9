/*
 * Maps an application record from JSON. Each property takes the key named in its attribute, and
 * the Mule version and server type are read into their own types.
 */
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.CloudHub.Model
{
    [Serializable]
    public class Application
    {
        [JsonProperty("versionId")]
        public string VersionId { get; set; }

        [JsonProperty("domain")]
        public string Domain { get; set; }

        [JsonProperty("fullDomain")]
        public string FullDomain { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("muleVersion")]
        public MuleVersion MuleVersion { get; set; }

        [JsonProperty("Server")]
        public string Server { get; set; }

        [JsonProperty("serverType")]
        public ServerType ServerType { get; set; }

    }
}
