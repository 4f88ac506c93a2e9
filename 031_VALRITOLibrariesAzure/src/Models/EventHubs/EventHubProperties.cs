/*
 * Holds an Event Hub's retention days, partition count, creation and update times and partition
 * ids. The status string is inherited from EventHubStatus.
 */
namespace VALRITO.Libraries.Azure.Models.EventHubs
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class EventHubProperties : EventHubStatus
    {
        [JsonProperty(PropertyName = "messageRetentionInDays")]
        public int MessageRetentionInDays { get; set; }

        [JsonProperty(PropertyName = "partitionCount")]
        public int PartitionCount { get; set; }

        /// <summary>
        /// These are non-nullable DateTime values, so a missing key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty(PropertyName = "createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty(PropertyName = "updatedAt")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty(PropertyName = "partitionIds")]
        public List<string> PartitionIds { get; set; }
    }
}
