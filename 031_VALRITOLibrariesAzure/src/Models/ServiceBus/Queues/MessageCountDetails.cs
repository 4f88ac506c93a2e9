/*
 * Splits a queue's messages into active, dead-lettered, scheduled and transfer counts, read from
 * the countDetails object of the queue properties.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.ServiceBus.Queues
{
    public class MessageCountDetails
    {
        /// <summary>
        /// Each count is an int, so an absent key leaves 0, which looks the same as an empty
        /// category.
        /// </summary>
        [JsonProperty("activeMessageCount")]
        public int ActiveMessageCount { get; set; }

        [JsonProperty("deadLetterMessageCount")]
        public int DeadLetterMessageCount { get; set; }

        [JsonProperty("scheduledMessageCount")]
        public int ScheduledMessageCount { get; set; }

        [JsonProperty("transferDeadLetterMessageCount")]
        public int TransferDeadLetterMessageCount { get; set; }

        [JsonProperty("transferMessageCount")]
        public int TransferMessageCount { get; set; }
    }
}
