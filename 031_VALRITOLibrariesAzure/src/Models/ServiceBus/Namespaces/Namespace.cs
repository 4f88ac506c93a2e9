using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ServiceBus.Namespaces
{
    /// <summary>
    /// The ServiceBusNamespace Link to Azure API References
    /// GET: https://docs.microsoft.com/en-us/rest/api/servicebus/get
    /// POST: https://docs.microsoft.com/en-us/rest/api/servicebus/createorupdate
    /// PATCH: https://docs.microsoft.com/en-us/rest/api/servicebus/update
    /// DELETE: https://docs.microsoft.com/en-us/rest/api/servicebus/delete
    /// </summary>
    public class Namespace : AzureResource
    {
        /// <summary>
        /// Service Bus namespace with its properties and SKU.
        /// </summary>
        [JsonProperty("properties")]
        public NamespaceProperties Properties { get; set; }
        [JsonProperty("sku")]
        public SKU SKU { get; set; }
    }
}
