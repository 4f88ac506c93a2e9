/*
 * Holds the values rendered into the README files for one agent start.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Agents.Models
{
    public class SourceInformationModel
    {
        public string AgentType { get; set; }

        public string MachineName { get; set; }

        public string LastStarted { get; set; }

        public string Folder { get; set; }

        public string Environment { get; set; }

        public bool DebugFlag { get; set; }

        public string Version { get; set; }

        public List<SourceInformationConnection> Connections { get; set; }

        public SourceInformationModel()
        {
            // The list is created here so that callers can add connections without checking for
            // null.
            Connections = new List<SourceInformationConnection>();
        }

    }
}
