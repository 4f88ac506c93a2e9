/*
 * Carries one search hit as a flat set of related entities: the logged Event, its message type,
 * endpoint and data part, and the integrations, services, systems and contracts it touches. It
 * also carries the log agent, the log database id, search field values and an open Context
 * dictionary, and has no behaviour of its own.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Log;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable()]
    public class SearchResult
    {
        public Event Event { get; set; }
        public MessageType MessageType { get; set; }
        public EndPoint EndPoint { get; set; }
        public MessageDataPart MessageDataPart { get; set; }
        public IList<Integration> Integrations { get; set; }
        public IList<Service> Services { get; set; }
        /// <summary>
        /// System here is the Config System class, not the System namespace, because types in the
        /// enclosing namespace are found first.
        /// </summary>
        public IList<System> Systems { get; set; }
        public IList<Contract> Contracts { get; set; }
        public IList<TransportContract> TransportContracts { get; set; }
        public LogAgent LogAgent { get; set; }
        public int LogDatabaseId { get; set; }
        public IList<SearchFieldValue> SearchFieldValues { get; set; }
        public SearchFieldValue SearchFieldValue { get; set; }
        public string GroupingValueToAddBefore { get; set; }
        public IDictionary<string, object> Context { get; set; }
    }
}
