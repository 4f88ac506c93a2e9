/*
 * Shared name, description and queue-type fields that queue information, topics and subscriptions
 * inherit.
 */
using System.Xml.Serialization;

namespace VALRITO.Libraries.IBM.MQ.Models
{
    public abstract class BaseInformation
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public QueueType QueueType { get; set; }
    }
}
