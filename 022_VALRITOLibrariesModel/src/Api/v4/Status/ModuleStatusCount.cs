namespace VALRITO.Libraries.Model.Api.v4.Status
{
    /// <summary>
    /// Quick statistic summary of each type of message
    /// </summary>
    public class ModuleStatusCount
    {
        /// <summary>
        /// Gets or sets the information count.
        /// </summary>
        /// <value>
        /// The information.
        /// </value>
        public int Information { get; set; }

        /// <summary>
        /// Gets or sets the warning count.
        /// </summary>
        /// <value>
        /// The warning.
        /// </value>
        public int Warning { get; set; }

        /// <summary>
        /// Gets or sets the error count.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        public int Error { get; set; }

        /// <summary>
        /// Gets or sets the critical count.
        /// </summary>
        /// <value>
        /// The critical.
        /// </value>
        public int Critical { get; set; }
    }
}
