/*
 * Defines the JSON shapes for the MQ calls: token reply, queue definitions, messages, batch
 * replies and statistics. Json.NET maps each property to the key in its JsonProperty attribute.
 * Queue settings are split over three classes, and each constructor runs its base first. A new
 * AnypointMQQueueDetails therefore starts with type "queue", DefaultTtl 120000, DefaultLockTtl
 * 10000 and DefaultDelay 20000.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.CloudHub.Model
{
    /// <summary>
    /// Reply from the login or token endpoint. GetToken reads only AccessToken and ExpiresIn, and
    /// null properties are left out when this object is serialized.
    /// </summary>
    public class AccessTokenResponse
    {

        [JsonProperty(PropertyName = "access_token", NullValueHandling = NullValueHandling.Ignore)]
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "token_type", NullValueHandling = NullValueHandling.Ignore)]
        public string TokenType { get; set; }

        [JsonProperty(PropertyName = "redirectUrl", NullValueHandling = NullValueHandling.Ignore)]
        public string RedirectUrl { get; set; }

        /// <summary>
        /// Nullable so that a missing expires_in stays null rather than 0; with 0, GetToken would
        /// set the expiry to the request time and the token would be dropped on the next call.
        /// </summary>
        [JsonProperty(PropertyName = "expires_in", NullValueHandling = NullValueHandling.Ignore)]
        public long? ExpiresIn { get; set; }

        [JsonProperty(PropertyName = "refresh_token", NullValueHandling = NullValueHandling.Ignore)]
        public string RefreshToken { get; set; }

    }

    /// <summary>
    /// Result for one message in a batch ack or nack: the message and lock ids inherited from
    /// MessageToBeDeleted, plus a status and its text.
    /// </summary>
    [Serializable]
    public class AckNackBatchResponse : MessageToBeDeleted
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("statusMessage")]
        public string StatusMessage { get; set; }

    }

    [Serializable]
    public class AnypointMQMessage
    {
        /// <summary>
        /// A new message gets fresh random GUIDs as its message and lock ids and an empty property
        /// map, so a sender need only set Body and any properties. Deserialization also runs this
        /// constructor first and then applies the values found in the JSON.
        /// </summary>
        public AnypointMQMessage()
        {
            this.Properties = new Dictionary<string, string>();
            Headers = new MessageHeader();
            Headers.MessageId = Guid.NewGuid().ToString();
            Headers.LockId = Guid.NewGuid().ToString();
        }

        [JsonProperty("headers")]
        public MessageHeader Headers { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; set; }

        public class MessageHeader
        {
            [JsonProperty("messageId")]
            public string MessageId { get; set; }

            [JsonProperty("lockId")]
            public string LockId { get; set; }

            /// <summary>
            /// Not nullable, so 0 is written when no delay was set.
            /// </summary>
            [JsonProperty("deliveryDelay")]
            public int DeliveryDelay { get; set; }

            [JsonProperty("messageGroupId")]
            public string MessageGroupId { get; set; }

            [JsonProperty("created")]
            public DateTime? Created { get; set; }
        }

    }

    [Serializable]
    public class AnypointMQQueueDetails : AnypointMQQueueWithDLQCoreDetails
    {
        public AnypointMQQueueDetails() : base()
        {
            DefaultLockTtl = 10000;
            DefaultDelay = 20000;
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("defaultLockTtl")]
        public long DefaultLockTtl { get; set; }

        [JsonProperty("defaultDelay")]
        public long DefaultDelay { get; set; }

        [JsonProperty("exchangeId")]
        public string ExchangeId { get; set; }

        /// <summary>
        /// Json.NET maps this private property because of its JsonProperty attribute. A queueId key
        /// reads into Name, and serializing writes Name under both name and queueId.
        /// </summary>
        [JsonProperty("queueId")]
        private string QueueId { get { return Name; } set { Name = value; } }
    }

    [Serializable]
    public class AnypointMQQueueWithDLQCoreDetails : AnypointMQQueueCoreDetails
    {
        public AnypointMQQueueWithDLQCoreDetails() : base()
        {

        }

        [JsonProperty("deadLetterQueueId")]
        public string DeadLetterQueueId { get; set; }

        /// <summary>
        /// No constructor sets this, so it is 0 unless assigned.
        /// </summary>
        [JsonProperty("maxDeliveries")]
        public int MaxDeliveries { get; set; }

    }

    [Serializable]
    public class AnypointMQQueueCoreDetails
    {
        public AnypointMQQueueCoreDetails()
        {
            DefaultTtl = 120000;
            Type = "queue";
        }

        [JsonProperty("encrypted")]
        public bool Encrypted { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("fifo")]
        public bool Fifo { get; set; }

        [JsonProperty("defaultTtl")]
        public long DefaultTtl { get; set; }

        [JsonProperty("deadLetterSources")]
        public string[] DeadLetterSources { get; set; }
    }

    /// <summary>
    /// Time series for one destination; each list holds date and value pairs, both kept as strings.
    /// </summary>
    [Serializable]
    public class AnypointMqStats
    {
        [JsonProperty("destination")]
        public string Destination { get; set; }

        [JsonProperty("messages")]
        public List<Messages> Messages { get; set; }

        [JsonProperty("inflightMessages")]
        public List<Messages> InflightMessages { get; set; }

        [JsonProperty("messagesVisible")]
        public List<Messages> MessagesVisible { get; set; }

        [JsonProperty("messagesSent")]
        public List<Messages> MessagesSent { get; set; }

        [JsonProperty("messagesReceived")]
        public List<Messages> MessagesReceived { get; set; }

        [JsonProperty("MessagesAcked")]
        public List<Messages> MessagesAcked { get; set; }

    }

    /// <summary>
    /// Flat counts for one destination, unlike the per-date series in AnypointMqStats.
    /// </summary>
    public class AnypointMQStatsSimple
    {
        [JsonProperty("destination")]
        public string Destination { get; set; }

        [JsonProperty("messages")]
        public long Messages { get; set; }

        [JsonProperty("inflightMessages")]
        public long InflightMessages { get; set; }
    }
}
