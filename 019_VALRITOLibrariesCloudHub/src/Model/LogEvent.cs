/*
 * Log line record; the event property needs the @ prefix because event is a C# keyword, and it
 * still serializes as event.
 */
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.CloudHub.Model
{
    [Serializable]
    public class LogEvent
    {
        public string recordId { get; set; }
        public string deploymentId { get; set; }
        public string instanceId { get; set; }
        public int line { get; set; }
        public Event @event { get; set; }
    }
}
