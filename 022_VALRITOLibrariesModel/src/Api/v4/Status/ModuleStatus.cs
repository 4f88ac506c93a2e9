using Newtonsoft.Json;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.Status
{
    /// <summary>
    /// Status summary of a specific VALRITO module.
    /// </summary>
    public class ModuleStatus
    {
        /// <summary>
        /// Gets or sets the module name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public PartStatusCode Status
        {
            // Computed on every read and never stored; null Parts reports OK.
            get
            {
                // If we null don't bother checking the parts
                if (Parts == null)
                {
                    return PartStatusCode.OK;
                }

                // Check all our statuses highest percedence vs current
                var status = PartStatusCode.OK;
                foreach (var p in this.Parts)
                {
                    // Relies on PartStatusCode values rising with severity, so the highest-valued
                    // part status wins; an empty list stays OK.
                    if (status < p.Status)
                    {
                        status = p.Status;
                    }
                }

                // Return our results
                return status;
            }
        }

        /// <summary>
        /// Gets or sets the parts.
        /// </summary>
        /// <value>
        /// The parts.
        /// </value>
        public List<PartStatus> Parts { get; set; }
    }
}
