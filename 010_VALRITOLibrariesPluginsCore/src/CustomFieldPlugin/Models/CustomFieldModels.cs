/*
 * Data passed to and returned from custom-field plug-ins. CustomValue is the extracted result.
 * EventMessage bundles an Event with its context properties and search-field values. MonitorView
 * carries a status code and its integrations. The repository items share the name, web site,
 * renaming and description fields of RepositoryItem and add their own id.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;

namespace VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    /// <summary>
    /// What a custom-field plug-in gets and gives: values, and the event, monitor view or
    /// repository item they are extracted from.
    /// </summary>
    public class CustomValue
    {
        public string Value { get; set; }
        public string Description { get; set; }
        public string WebSite { get; set; }
    }

    public class EventMessage
    {
        /// <summary>
        /// Values are object-typed, so plug-ins must cast each context property themselves.
        /// </summary>
        public IDictionary<string, object> Context { get; set; }
        public Event Event { get; set; }
        public IList<SearchFieldValue> SearchFieldValues { get; set; }
    }

    /// <summary>
    /// Many fields are nullable because an event may lack them; EventId, MessageGuid and
    /// LocalInterchangeId are not, and default to an empty Guid.
    /// </summary>
    public class Event
    {
        public Guid EventId { get; set; }
        public DateTime LogDateTime { get; set; }
        public int? SequenceNo { get; set; }
        public int? AgentCategoryId { get; set; }
        public int? EventNumber { get; set; }
        public Guid MessageGuid { get; set; }
        public int? MessageTypeId { get; set; }
        public string OriginalMessageTypeName { get; set; }
        public int? Size { get; set; }
        public string LogText { get; set; }
        public ProcessingState ProcessingState { get; set; }
        public long? LogStatusId { get; set; }
        public int? ReceiptStatusId { get; set; }
        public Guid? ServiceInstanceActivityId { get; set; }
        public int? ServiceInstanceSequenceNo { get; set; }
        public string ProcessingMachineName { get; set; }
        public string ProcessName { get; set; }
        public string ProcessingModuleName { get; set; }
        public string ProcessingModuleType { get; set; }
        public int? ProcessingTime { get; set; }
        public string ApplicationInterchangeId { get; set; }
        public Guid LocalInterchangeId { get; set; }
        public string EndpointUri { get; set; }
        public string EndpointName { get; set; }
        public int? EndpointDirection { get; set; }
        public int? EndpointId { get; set; }
    }

    public class SearchFieldValue
    {
        public Guid? SearchFieldValueId { get; set; }
        public int? SearchFieldId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class MonitorStatusCode
    {
        public int StatusCode { get; set; }
        public string Name { get; set; }
    }

    public class MonitorView
    {
        public int MessageViewId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string WebSite { get; set; }
        public MonitorStatusCode StatusCode { get; set; }
        /// <summary>
        /// Null until set; consumers must check for null before enumerating.
        /// </summary>
        public List<Integration> Integrations { get; set; }
    }

    /// <summary>
    /// Abstract, so only the concrete kinds below are created; each adds its own id field.
    /// </summary>
    public abstract class RepositoryItem : IRepositoryItem
    {
        public string Name { get; set; }
        public string WebSite { get; set; }
        public string ArtifactRenaming { get; set; }
        public string Description { get; set; }
    }

    public class Integration : RepositoryItem
    {
        public int IntegrationId { get; set; }
    }

    public class Service : RepositoryItem
    {
        public int ServiceId { get; set; }
    }

    public class MessageType : RepositoryItem
    {
        public int MessageTypeId { get; set; }
    }

    public class EndPoint : RepositoryItem
    {
        public int EndPointId { get; set; }
    }

    /// <summary>
    /// Inside this namespace the simple name System refers to this class, so any framework type
    /// here must be written as global::System.X; the using directive at the top resolves before
    /// this class is declared and is unaffected.
    /// </summary>
    public class System : RepositoryItem
    {
        public int SystemId { get; set; }
    }
}
