/*
 * Maps one queue's JSON into a public Queue. Json.NET fills QueueApiResult, including the nested
 * arguments object, whose hyphenated keys bind through JsonProperty. ConvertToQueue copies the
 * plain fields and takes the length and TTL limits from arguments when that object is present. It
 * also turns the head message timestamp, in epoch seconds, into a UTC DateTime.
 */
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.RabbitMQ.Utils.Model
{
    [Serializable]
    public class Queue
    {
        public string Name { get; set; }
        public string Node { get; set; }
        public string State { get; set; }
        public string VirtualHost { get; set; }
        public bool Durable { get; set; }
        public bool AutoDelete { get; set; }
        public int Messages { get; set; }
        /// <summary>
        /// Null unless a usable head message timestamp came back.
        /// </summary>
        public DateTime? OldestMessageDateTime { get; set; }
        public int? MaxLength { get; set; }
        public int? MessageTTL { get; set; }
    }

    [Serializable]
    internal class QueueApiResult
    {
        public string name { get; set; }
        public string node { get; set; }
        public string state { get; set; }
        public string vhost { get; set; }
        public bool durable { get; set; }
        public bool auto_delete { get; set; }
        public int messages { get; set; }
        public long? head_message_timestamp { get; set; }
        public ArgumentsApiResult arguments { get; set; }

        internal Queue ConvertToQueue()
        {
            Queue q = new Queue()
            {
                Name = name,
                Node = node,
                State = state,
                VirtualHost = vhost,
                Durable = durable,
                AutoDelete = auto_delete,
            };

            // Without an arguments object, MaxLength and MessageTTL stay null.
            if (arguments != null)
            {
                q.MaxLength = arguments.MaxLength;
                q.MessageTTL = arguments.MessageTTL;
            }

            q.Messages = messages;

            // Only positive values below 253402300800, the seconds from 1970 to the year 10000,
            // are converted, which keeps AddSeconds inside DateTime's range; other values leave
            // OldestMessageDateTime null.
            if (
                head_message_timestamp != null &&
                0 < head_message_timestamp &&
                head_message_timestamp < 253402300800
            )
            {
                var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // 86400 gives the epoch plus one day, in UTC.
                q.OldestMessageDateTime = epoch.AddSeconds((long)head_message_timestamp);
            }

            return q;
        }

        /// <summary>
        /// Holds only the two queue arguments that the public Queue exposes; Json.NET skips the
        /// other keys.
        /// </summary>
        public class ArgumentsApiResult
        {
            [JsonProperty("x-message-ttl")]
            public int? MessageTTL { get; set; }

            [JsonProperty("x-max-length")]
            public int? MaxLength { get; set; }
        }
    }
}
