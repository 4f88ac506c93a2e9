/*
 * Release-notes agent: its slug, name, type, URI and documentation link, its latest package, and
 * the agents above it in ParentAgents.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Models.Generic.ReleaseNotes
{
    public class Agent
    {
        public Agent()
        {
        }

        public string Slug { get; set; }
        public string Name { get; set; }
        public string AgentType { get; set; }
        public string AgentUri { get; set; }
        public string DocumentationLink { get; set; }

        public Package LatestVersion { get; set; }

        public List<Agent> ParentAgents { get; set; }
    }
}
