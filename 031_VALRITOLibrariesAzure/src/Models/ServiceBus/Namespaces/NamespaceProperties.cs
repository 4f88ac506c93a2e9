/*
 * Carries a Service Bus namespace's status fields, which Namespace reads from the properties
 * object of its JSON.
 */
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.Azure.Models.ServiceBus.Namespaces
{
    public class NamespaceProperties
    {
        [JsonProperty("provisioningState")]
        public string ProvisioningState { get; set; }

        [JsonProperty("metricId")]
        public string MetricId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Unlike the queue and topic timestamps, these are typed DateTime, so a missing key leaves
        /// DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("updatedAt")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("serviceBusEndpoint")]
        public string ServiceBusEndpoint { get; set; }
    }
}
