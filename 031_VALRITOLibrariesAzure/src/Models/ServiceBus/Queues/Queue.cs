using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ServiceBus.Queues
{
    /// <summary>
    /// The ServiceBusQueue Link to Azure API References
    /// GET: https://docs.microsoft.com/en-us/rest/api/servicebus/queues/get
    /// POST: https://docs.microsoft.com/en-us/rest/api/servicebus/queues/createorupdate
    /// PATCH: https://docs.microsoft.com/en-us/rest/api/servicebus/queues/update
    /// DELETE: https://docs.microsoft.com/en-us/rest/api/servicebus/queues/delete
    /// </summary>
    public class Queue : AzureResource
    {
        /// <summary>
        /// Service Bus queue resource; this is a different type from Storage.Queue, so check which
        /// namespace is imported.
        /// </summary>
        [JsonProperty("properties")]
        public QueueProperties Properties { get; set; }
    }
}
