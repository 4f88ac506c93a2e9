/*
 * Has the same fields as LogEvent. ConvertToLogEvent copies them one by one into a new LogEvent,
 * which shares the same Event object rather than a copy.
 */
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.CloudHub.Model
{
    [Serializable]
    public class LogEventApiResult
    {
        public string recordId { get; set; }
        public string deploymentId { get; set; }
        public string instanceId { get; set; }
        public int line { get; set; }
        public Event @event { get; set; }

        internal LogEvent ConvertToLogEvent()
        {
            return new LogEvent() { recordId = recordId, deploymentId = deploymentId, instanceId = instanceId, line = line, @event = @event };
        }
    }

}
