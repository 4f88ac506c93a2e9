/*
 * Plain data object carrying one log event: a timestamp, the raw message bytes, a string-to-string
 * property map and processing metadata such as user, machine, process, module and endpoint. It has
 * no behaviour and no checks, so every property keeps its type's default (null, zero or an empty
 * Guid) until a caller sets it.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Contracts.LogApi.Data
{
    /// <summary>
    /// A log event sent through the WCF Log API contracts. Message is the body, KeyValues the
    /// context properties.
    /// </summary>
    public class Event
    {
        public DateTime LogDateTime { get; set; }
        public string ProcessingUser { get; set; }
        /// <summary>
        /// Raw bytes of the message body; no encoding is fixed here.
        /// </summary>
        public byte[] Message { get; set; }
        public Dictionary<string, string> KeyValues { get; set; }
        public int EventNumber { get; set; }
        public string LogText { get; set; }
        public long LogStatusId { get; set; }
        public Guid ServiceInstanceActivityId { get; set; }
        public int SequenceNo { get; set; }
        public string ProcessingMachineName { get; set; }
        public string ProcessName { get; set; }
        public string ProcessingModuleName { get; set; }
        public string ProcessingModuleType { get; set; }
        public string ApplicationInterchangeId { get; set; }
        public Guid LocalInterchangeId { get; set; }
        public string EndPointUri { get; set; }
        public string EndPointName { get; set; }
        /// <summary>
        /// Direction and type stay plain ints here, so any number is accepted, unlike the
        /// enum-typed fields of LogEvent.
        /// </summary>
        public int EndPointDirection { get; set; }
        public int EndPointType { get; set; }
        public int ProcessingTime { get; set; }
        public string OriginalMessageTypeName { get; set; }
    }
}
