/*
 * Holds content link metadata. The foreach item count is nullable and stays null when the key is
 * absent.
 */
namespace VALRITO.Libraries.Azure.Models.LogicApps.Common
{
    using Newtonsoft.Json;

    public class ContentLinkMetadata
    {
        [JsonProperty(PropertyName = "foreachItemsCount")]
        public int? ForeachItemsCount { get; set; }
    }
}
