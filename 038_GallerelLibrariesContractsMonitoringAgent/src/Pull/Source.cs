using System.Collections.Generic;

namespace Gallerel.Libraries.Contracts.MonitoringAgent.Pull
{
    /// <summary>
    /// What a monitoring agent answers when it is pulled: who it is, and its categories,
    /// applications and resources with their status.
    /// </summary>
    public class Source
    {
        public string Version { get; set; }
        public string Server { get; set; }
        public string Environment { get; set; }
        public string AgentType { get; set; }

        public List<Category> Categories { get; set; } = new List<Category>();
        public List<Application> Applications { get; set; } = new List<Application>();
        public List<Resource> Resources { get; set; } = new List<Resource>();
    }
}
