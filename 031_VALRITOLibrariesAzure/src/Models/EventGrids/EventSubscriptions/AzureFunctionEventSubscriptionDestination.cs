/*
 * Models an Event Grid subscription destination as JSON. It holds an endpoint type string and a
 * properties object with a resource id and batch settings.
 */
namespace VALRITO.Libraries.Azure.Models.EventGrids.EventSubscriptions
{
    using Newtonsoft.Json;

    public class AzureFunctionEventSubscriptionDestination
    {
        [JsonProperty(PropertyName = "endpointType")]
        public string EndpointType { get; set; }

        /// <summary>
        /// This has no JsonProperty attribute, so Json.NET writes it under the name Properties.
        /// Reads match names case-insensitively, so a lowercase properties key still binds.
        /// </summary>
        public DestinationProperties Properties { get; set; }

    }

    public class DestinationProperties
    {
        [JsonProperty(PropertyName = "resourceId")]
        public string ResourceId { get; set; }

        [JsonProperty(PropertyName = "maxEventsPerBatch")]
        public int MaxEventsPerBatch { get; set; }

        [JsonProperty(PropertyName = "preferredBatchSizeInKilobytes")]
        public string PreferredBatchSizeInKilobytes { get; set; }
    }
}
