/*
 * Holds a monitor agent's alive flag and last ping time.
 */
using System;

namespace VALRITO.Libraries.Model.Api.v1_0
{
    public class MonitorAgentStatus
    {
        public MonitorAgentStatus()
        { }

        public bool IsAlive { get; set; }
        public DateTime LastPing { get; set; }
    }
}
