using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Contracts.LogRestApi
{
    /// <summary>
    /// A log event as posted to the Log API (JSON). Body, and each entry of Bodies, is a message
    /// body; Context holds the message's context properties by name.
    /// </summary>
    public class LogEvent
    {
        public int LogAgentValueId { get; set; }
        public DateTimeOffset LogDateTime { get; set; }
        public string EndPointName { get; set; }
        public string EndPointUri { get; set; }
        public LogEventEndPointDirection EndPointDirection { get; set; }
        public LogEventEndPointType EndPointTypeId { get; set; }
        public string OriginalMessageTypeName { get; set; }
        public LogEventEventDirection? EventDirection { get; set; }
        public string ProcessingUser { get; set; }
        public int SequenceNo { get; set; }
        public int EventNumber { get; set; }
        public string LogText { get; set; }
        public string ApplicationInterchangeId { get; set; }
        public Guid LocalInterchangeId { get; set; }
        public int LogStatus { get; set; }
        public string ProcessName { get; set; }
        public string ProcessingMachineName { get; set; }
        public string ProcessingModuleName { get; set; }
        public string ProcessingModuleType { get; set; }
        public Guid? ServiceInstanceActivityId { get; set; }
        public int ProcessingTime { get; set; }
        public byte[] Body { get; set; }
        public List<byte[]> Bodies { get; set; }
        public IDictionary<string, string> Context { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
