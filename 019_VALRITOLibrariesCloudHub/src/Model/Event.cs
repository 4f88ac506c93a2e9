/*
 * One log event, bound to JSON by matching property names; timestamp is a plain number, not a
 * date.
 */
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.CloudHub.Model
{
    [Serializable]
    public class Event
    {
        public string loggerName { get; set; }
        public string threadName { get; set; }
        public long timestamp { get; set; }
        public string message { get; set; }
        public string priority { get; set; }
    }
}
