/*
 * Mirrors the properties object of a Service Bus queue, with one property per camelCase key.
 * Timestamps and durations stay strings, so callers parse them when they need them. Counts, sizes
 * and flags are typed numbers and booleans, and the per-category counts nest in
 * MessageCountDetails.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ServiceBus.Queues
{
    public class QueueProperties
    {
        [JsonProperty("accessedAt")]
        public string AccessedAt { get; set; }

        [JsonProperty("autoDeleteOnIdle")]
        public string AutoDeleteOnIdle { get; set; }

        /// <summary>
        /// Null when the response has no countDetails object, so check it before reading its
        /// counts.
        /// </summary>
        [JsonProperty("countDetails")]
        public MessageCountDetails CountDetails { get; set; }

        [JsonProperty("createdAt")]
        public string CreatedAt { get; set; }

        [JsonProperty("deadLetteringOnMessageExpiration")]
        public bool DeadLetteringOnMessageExpiration { get; set; }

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

        [JsonProperty("forwardDeadLetteredMessagesTo")]
        public string ForwardDeadLetteredMessagesTo { get; set; }

        [JsonProperty("forwardTo")]
        public string ForwardTo { get; set; }

        [JsonProperty("lockDuration")]
        public string LockDuration { get; set; }

        [JsonProperty("maxDeliveryCount")]
        public int MaxDeliveryCount { get; set; }

        [JsonProperty("maxSizeInMegabytes")]
        public int MaxSizeInMegabytes { get; set; }

        /// <summary>
        /// A single total kept next to the per-category breakdown in CountDetails; neither one is
        /// computed from the other here.
        /// </summary>
        [JsonProperty("messageCount")]
        public int MessageCount { get; set; }

        [JsonProperty("requiresDuplicateDetection")]
        public bool RequiresDuplicateDetection { get; set; }

        [JsonProperty("requiresSession")]
        public bool RequiresSession { get; set; }

        /// <summary>
        /// Held as a long because byte totals pass the int limit of 2,147,483,647: a 5120 MB queue
        /// can hold 5,368,709,120 bytes.
        /// </summary>
        [JsonProperty("sizeInBytes")]
        public long SizeInBytes { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("updatedAt")]
        public string UpdatedAt { get; set; }
    }
}
