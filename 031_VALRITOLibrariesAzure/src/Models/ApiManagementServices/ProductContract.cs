/*
 * An Azure resource whose JSON "properties" object is read into ProductProperties.
 */
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ApiManagementServices
{
    public class ProductContract : AzureResource
    {
        [JsonProperty("properties")]
        public ProductProperties Properties { get; set; }
    }
}
