/*
 * Subscription details naming its topic, its destination queue manager and its destination.
 */
using System.Xml.Serialization;

namespace VALRITO.Libraries.IBM.MQ.Models
{
    public class Subscription : BaseInformation
    {
        public string TopicName { get; set; }
        public string DestinationQueueManager { get; set; }
        public string DestinationName { get; set; }
    }
}
