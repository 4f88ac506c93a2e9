/*
 * Identifies the image a VM was built from by publisher, offer, SKU and version, plus an exact
 * version string.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.VirtualMachines
{
    public class ImageReference
    {
        [JsonProperty("exactVersion")]
        public string ExactVersion { get; set; }

        [JsonProperty("publisher")]
        public string Publisher { get; set; }

        [JsonProperty("offer")]
        public string Offer { get; set; }

        [JsonProperty("sku")]
        public string SKU { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
