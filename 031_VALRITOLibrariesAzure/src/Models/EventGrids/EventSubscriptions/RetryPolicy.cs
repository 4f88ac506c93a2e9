/*
 * Sets how Event Grid retries a delivery: a maximum attempt count and a time-to-live in minutes.
 * Both are ints, so a missing key reads as 0.
 */
namespace VALRITO.Libraries.Azure.Models.EventGrids.EventSubscriptions
{
    using Newtonsoft.Json;

    public class RetryPolicy
    {
        [JsonProperty(PropertyName = "maxDeliveryAttempts")]
        public int MaxDeliveryAttempts { get; set; }

        [JsonProperty(PropertyName = "eventTimeToLiveInMinutes")]
        public int EventTimeToLiveInMinutes { get; set; }
    }
}
