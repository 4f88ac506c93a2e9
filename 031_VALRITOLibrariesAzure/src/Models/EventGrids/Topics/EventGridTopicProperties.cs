/*
 * Holds an Event Grid topic's endpoint, input schema, metric resource id and public network access
 * setting. These sit on top of the inherited provisioning state.
 */
namespace VALRITO.Libraries.Azure.Models.EventGrids.Topics
{
    using Newtonsoft.Json;
    using System;

    public class EventGridTopicProperties : EventGridStatus
    {
        [JsonProperty(PropertyName = "endpoint")]
        public string Endpoint { get; set; }

        [JsonProperty(PropertyName = "inputSchema")]
        public string InputSchema { get; set; }

        /// <summary>
        /// Typed as Guid, so a JSON value that is null or not a valid GUID makes deserialization
        /// fail.
        /// </summary>
        [JsonProperty(PropertyName = "metricResourceId")]
        public Guid MetricResourceId { get; set; }

        [JsonProperty(PropertyName = "publicNetworkAccess")]
        public string PublicNetworkAccess { get; set; }
    }
}
