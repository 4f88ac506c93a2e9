/*
 * Maps the runtime description of an Event Hub partition. RuntimeMetadataRoot wraps it under a
 * PartitionDescription key.
 */
namespace VALRITO.Libraries.Azure.Models.EventHubs
{
    using Newtonsoft.Json;
    using System;

    public class PartitionDescription
    {
        /// <summary>
        /// The @ prefix is how Json.NET names XML attributes when converting XML to JSON, so these
        /// keys receive the namespace declarations.
        /// </summary>
        [JsonProperty(PropertyName = "@xmlns")]
        public string Xmlns { get; set; }

        [JsonProperty(PropertyName = "@xmlns:i")]
        public string XmlnsI { get; set; }

        /// <summary>
        /// Sizes, sequence numbers, rates and offsets are kept as strings; only the last enqueued
        /// time is parsed, as a DateTime.
        /// </summary>
        public string SizeInBytes { get; set; }
        public string BeginSequenceNumber { get; set; }
        public string EndSequenceNumber { get; set; }
        public string IncomingBytesPerSecond { get; set; }
        public string OutgoingBytesPerSecond { get; set; }
        public string LastEnqueuedOffset { get; set; }
        public DateTime LastEnqueuedTimeUtc { get; set; }
    }

    public class RuntimeMetadataRoot
    {
        public PartitionDescription PartitionDescription { get; set; }
    }
}
