/*
 * Message id and lock id pair that identifies one locked message; AckNackBatchResponse builds on
 * it.
 */
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.CloudHub.Model
{
    [Serializable]
    public class MessageToBeDeleted
    {
        [JsonProperty("messageId")]
        public string MessageId { get; set; }

        [JsonProperty("lockId")]
        public string LockId { get; set; }

    }
}
