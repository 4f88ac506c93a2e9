/*
 * Models the blob storage target for undeliverable events. It holds an endpoint type plus
 * properties naming the storage resource id and the blob container.
 */
namespace VALRITO.Libraries.Azure.Models.EventGrids.EventSubscriptions
{
    using Newtonsoft.Json;

    public class StorageBlobDeadLetterDestination
    {
        [JsonProperty(PropertyName = "endpointType")]
        public string EndpointType { get; set; }

        /// <summary>
        /// This has no JsonProperty attribute, so it serializes as Properties.
        /// </summary>
        public DeadLetterDestinationProperties Properties { get; set; }
    }

    public class DeadLetterDestinationProperties
    {
        [JsonProperty(PropertyName = "resourceId")]
        public string ResourceId { get; set; }

        [JsonProperty(PropertyName = "blobContainerName")]
        public string BlobContainerName { get; set; }
    }
}
