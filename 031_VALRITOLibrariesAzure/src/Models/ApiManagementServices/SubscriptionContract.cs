/*
 * An Azure resource whose JSON "properties" object is read into SubscriptionProperties.
 */
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ApiManagementServices
{
    public class SubscriptionContract : AzureResource
    {
        [JsonProperty("properties")]
        public SubscriptionProperties Properties { get; set; }
    }
}
