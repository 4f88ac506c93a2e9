/*
 * Holds the same five message counts as the queue's MessageCountDetails, as a separate type for
 * topic properties; keys map from camelCase and absent ones read as 0.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ServiceBus.Topics.ApiResult
{
    public class TopicPropertiesCountDetails_ApiResult
    {
        [JsonProperty("activeMessageCount")]
        public int ActiveMessageCount { get; set; }

        [JsonProperty("deadLetterMessageCount")]
        public int DeadLetterMessageCount { get; set; }

        [JsonProperty("scheduledMessageCount")]
        public int ScheduledMessageCount { get; set; }

        [JsonProperty("transferMessageCount")]
        public int TransferMessageCount { get; set; }

        [JsonProperty("transferDeadLetterMessageCount")]
        public int TransferDeadLetterMessageCount { get; set; }
    }
}
