/*
 * Carries the properties block of an Event Grid subscription. It holds the topic, delivery schema,
 * labels, filter, retry policy, destination and dead-letter storage target. The provisioning state
 * is inherited from EventGridStatus in the Topics namespace.
 */
namespace VALRITO.Libraries.Azure.Models.EventGrids.EventSubscriptions
{
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using Topics;

    public class EventSubscriptionProperties : EventGridStatus
    {
        [JsonProperty(PropertyName = "topic")]
        public string Topic { get; set; }

        [JsonProperty(PropertyName = "eventDeliverySchema")]
        public string EventDeliverySchema { get; set; }

        [JsonProperty(PropertyName = "labels")]
        public List<string> Labels { get; set; }

        [JsonProperty(PropertyName = "filter")]
        public Filter Filter { get; set; }

        [JsonProperty(PropertyName = "retryPolicy")]
        public RetryPolicy RetryPolicy { get; set; }

        /// <summary>
        /// Unlike its siblings, this has no JsonProperty attribute. It is written as Destination
        /// and read through Json.NET's case-insensitive name match.
        /// </summary>
        public AzureFunctionEventSubscriptionDestination Destination { get; set; }

        [JsonProperty(PropertyName = "deadLetterDestination")]
        public StorageBlobDeadLetterDestination DeadLetterDestination { get; set; }
    }
}
