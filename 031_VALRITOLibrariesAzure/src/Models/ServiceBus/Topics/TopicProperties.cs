/*
 * Mirrors a Service Bus topic's properties object. It is close to the queue model, but has
 * subscriptionCount and supportOrdering in place of the session, lock, delivery and forwarding
 * settings. Timestamps and durations stay raw strings, and the counts nest in
 * TopicPropertiesCountDetails_ApiResult.
 */
using VALRITO.Libraries.Azure.Models.ServiceBus.Topics.ApiResult;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ServiceBus.Topics
{
    public class TopicProperties
    {
        [JsonProperty("accessedAt")]
        public string AccessedAt { get; set; }

        [JsonProperty("autoDeleteOnIdle")]
        public string AutoDeleteOnIdle { get; set; }

        [JsonProperty("countDetails")]
        public TopicPropertiesCountDetails_ApiResult CountDetails { get; set; }

        [JsonProperty("createdAt")]
        public string CreatedAt { get; set; }

        [JsonProperty("defaultMessageTimeToLive")]
        public string DefaultMessageTimeToLive { get; set; }

        [JsonProperty("duplicateDetectionHistoryTimeWindow")]
        public string DuplicateDetectionHistoryTimeWindow { get; set; }

        [JsonProperty("enableBatchedOperations")]
        public bool EnableBatchedOperations { get; set; }

        [JsonProperty("enableExpress")]
        public bool EnableExpress { get; set; }

        [JsonProperty("enablePartitioning")]
        public bool EnablePartitioning { get; set; }

        [JsonProperty("maxSizeInMegabytes")]
        public int MaxSizeInMegabytes { get; set; }

        [JsonProperty("requiresDuplicateDetection")]
        public bool RequiresDuplicateDetection { get; set; }

        /// <summary>
        /// A long because sizes can pass the int limit: 1024 MB is 1,073,741,824 bytes, and twice
        /// that already goes over 2,147,483,647.
        /// </summary>
        [JsonProperty("sizeInBytes")]
        public long SizeInBytes { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Number of subscriptions as reported; it reads 0 both when there are none and when the
        /// key is missing.
        /// </summary>
        [JsonProperty("subscriptionCount")]
        public int SubscriptionCount { get; set; }

        [JsonProperty("supportOrdering")]
        public bool SupportOrdering { get; set; }

        [JsonProperty("updatedAt")]
        public string UpdatedAt { get; set; }
    }
}
