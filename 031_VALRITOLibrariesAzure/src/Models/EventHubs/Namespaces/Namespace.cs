/*
 * Wraps an Event Hubs namespace resource with its SKU and its properties block, both mapped from
 * lowercase JSON keys.
 */
namespace VALRITO.Libraries.Azure.Models.EventHubs.Namespaces
{
    using Base;
    using Newtonsoft.Json;

    public class Namespace : AzureResource
    {
        [JsonProperty(PropertyName = "sku")]
        public SKU SKU { get; set; }
        [JsonProperty(PropertyName = "properties")]
        public NamespaceProperties Properties { get; set; }
    }
}
