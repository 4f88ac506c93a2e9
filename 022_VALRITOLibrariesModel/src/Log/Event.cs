/*
 * Serializable model of one logged message event: timing, status, processing host and module,
 * interchange ids, endpoint, message type and body statistics. ServiceInstanceSequenceNo and
 * ProcessingStateValue are views over SequenceNo and ProcessingState, not separate storage. The
 * LogCreatedItem overrides report EventId and the Event item type. No setter checks or links
 * related values, so LogStatusId and LogStatusCode, for example, can disagree.
 */
using System;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log.Interfaces;
using VALRITO.Libraries.Model.Log.Types;

namespace VALRITO.Libraries.Model.Log
{
    /// <summary>
    /// A logged message event, as written by the log agents and read back by the searches.
    /// </summary>
    [Serializable]
    public class Event : LogCreatedItem
    {
        public Guid EventId { get; set; }
        public DateTimeOffset LogDateTime { get; set; }
        /// <summary>
        /// Non-nullable, so an unset source reads as 0.
        /// </summary>
        public long AgentSourceId { get; set; }
        public int? EventNumber { get; set; }
        public string LogText { get; set; }
        public long? LogStatusId { get; set; }
        public LogStatusCode LogStatusCode { get; set; }
        public int? ReceiptStatusId { get; set; }
        public Guid? ServiceInstanceActivityId { get; set; }
        public int? SequenceNo { get; set; }

        /// <summary>
        /// Same value as <see cref="SequenceNo"/>.
        /// </summary>
        public int? ServiceInstanceSequenceNo
        {
            get { return SequenceNo; }
            set { SequenceNo = value; }
        }
        public int? AgentCategoryId { get; set; }
        public string ProcessingMachineName { get; set; }
        public string ProcessName { get; set; }
        public string ProcessingModuleName { get; set; }
        public string ProcessingModuleType { get; set; }

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int? ProcessingTime { get; set; }
        public string ApplicationInterchangeId { get; set; }
        public Guid? LocalInterchangeId { get; set; }
        public int? EndpointId { get; set; }
        public string EndpointUri { get; set; }
        public string EndpointName { get; set; }
        public int? EndpointDirection { get; set; }
        /// <summary>
        /// Non-nullable, unlike EndpointId and EndpointDirection, so an unset type reads as 0.
        /// </summary>
        public int EndpointTypeId { get; set; }
        public EventDirection? EventDirection { get; set; }
        public Guid? MessageGuid { get; set; }
        public int? MessageTypeId { get; set; }
        public string OriginalMessageTypeName { get; set; }
        /// <summary>
        /// Count of bodies, separate from Size, which holds their total byte length.
        /// </summary>
        public int? NumberOfMessageBodies { get; set; }

        /// <summary>
        /// Total size in bytes of the message bodies.
        /// </summary>
        public long? Size { get; set; }
        public ProcessingState ProcessingState { get; set; }

        /// <summary>
        /// Sets the processing state from its stored integer.
        /// </summary>
        public int ProcessingStateValue
        {
            get { return (int)ProcessingState; }
            set { ProcessingState = (ProcessingState)value; }
        }

        public override Guid? GetItemId()
        {
            return EventId;
        }

        public override LogItemTypes GetLogItemType()
        {
            return LogItemTypes.Event;
        }
    }
}
