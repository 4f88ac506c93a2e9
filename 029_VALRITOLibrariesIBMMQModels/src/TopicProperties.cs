/*
 * Topic settings: whether puts are allowed, plus a count of subscriptions.
 */
using System.Xml.Serialization;

namespace VALRITO.Libraries.IBM.MQ.Models
{
    public class TopicProperties
    {
        public bool AllowPutMessages { get; set; }
        public int SubscriptionCount { get; set; }
    }
}
