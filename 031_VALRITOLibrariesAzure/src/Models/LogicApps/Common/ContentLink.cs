/*
 * Describes linked Logic Apps content: the uri where it lives, its size, version, hash and
 * metadata.
 */
namespace VALRITO.Libraries.Azure.Models.LogicApps.Common
{
    using Newtonsoft.Json;

    public class ContentLink
    {
        [JsonProperty(PropertyName = "contentHash")]
        public ContentHash ContentHash { get; set; }

        /// <summary>
        /// Typed as long, so sizes beyond the int range still read. A missing key reads as 0.
        /// </summary>
        [JsonProperty(PropertyName = "contentSize")]
        public long ContentSize { get; set; }

        [JsonProperty(PropertyName = "contentVersion")]
        public string ContentVersion { get; set; }

        [JsonProperty(PropertyName = "metadata")]
        public ContentLinkMetadata Metadata { get; set; }

        [JsonProperty(PropertyName = "uri")]
        public string Uri { get; set; }
    }
}
