using Newtonsoft.Json;

namespace VALRITO.Libraries.Model.Api.v4.Status
{
    /// <summary>
    /// Status of a part of an VALRITO module.
    /// </summary>
    public class PartStatus
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is promoted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is promoted; otherwise, <c>false</c>.
        /// </value>
        public bool IsPromoted { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public PartStatusCode Status { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count { get; set; }

        /// <summary>
        /// Gets the linkt.
        /// </summary>
        /// <value>
        /// The link.
        /// </value>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Link { get; set; }
    }
}
