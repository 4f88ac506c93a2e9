/*
 * Extends Event with data around one event: log database id, search fields, message type,
 * endpoint, log agent, integrations, services, systems, contracts and comments.
 */
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.FlowEventDetails
{
    public class FlowEventDetailsEvent : Event
    {
        public int LogDatabaseId { get; set; }
        public List<FlowEventDetailsSearchField> EventDetailsSearchFields { get; set; }
        public MessageType MessageType { get; set; }
        public EndPoint EndPoint { get; set; }
        public LogAgent LogAgent { get; set; }
        public IList<TransportContract> TransportContracts { get; set; }
        public List<Integration> Integrations { get; set; }
        public List<Service> Services { get; set; }
        /// <summary>
        /// Qualified because a bare System would bind to the System namespace, not the Config type.
        /// </summary>
        public List<Config.System> Systems { get; set; }
        public List<Contract> Contracts { get; set; }
        public List<Comment> Comments { get; set; }
        /// <summary>
        /// Untyped values keyed by string.
        /// </summary>
        public IDictionary<string, object> Context { get; set; }
    }
}
