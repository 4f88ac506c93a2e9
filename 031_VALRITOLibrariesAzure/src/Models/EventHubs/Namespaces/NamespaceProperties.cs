/*
 * Holds an Event Hubs namespace's settings: auto-inflate and Kafka flags, maximum throughput
 * units, metric id, service bus endpoint and timestamps. The status string is inherited.
 */
namespace VALRITO.Libraries.Azure.Models.EventHubs.Namespaces
{
    using Newtonsoft.Json;

    public class NamespaceProperties : EventHubStatus
    {
        /// <summary>
        /// Timestamps are strings here, unlike the DateTime fields on EventHubProperties, so no
        /// date parsing happens on read.
        /// </summary>
        [JsonProperty(PropertyName = "createdAt")]
        public string CreatedAt { get; set; }

        [JsonProperty(PropertyName = "isAutoInflateEnabled")]
        public bool IsAutoInflateEnabled { get; set; }

        [JsonProperty(PropertyName = "kafkaEnabled")]
        public bool KafkaEnabled { get; set; }

        [JsonProperty(PropertyName = "maximumThroughputUnits")]
        public int MaximumThroughputUnits { get; set; }

        [JsonProperty(PropertyName = "metricId")]
        public string MetricId { get; set; }

        /// <summary>
        /// Provisioning state is read from its own JSON key, alongside the inherited status; the
        /// two values are independent.
        /// </summary>
        [JsonProperty(PropertyName = "provisioningState")]
        public string ProvisioningState { get; set; }

        [JsonProperty(PropertyName = "serviceBusEndpoint")]
        public string ServiceBusEndpoint { get; set; }

        [JsonProperty(PropertyName = "updatedAt")]
        public string UpdatedAt { get; set; }
    }
}
