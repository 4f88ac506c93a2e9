/*
 * Topic details. The constructor creates a TopicProperties with AllowPutMessages set to true and
 * SubscriptionCount left at 0, so Properties starts non-null.
 */
using System.Xml.Serialization;

namespace VALRITO.Libraries.IBM.MQ.Models
{
    public class Topic : BaseInformation
    {
        public Topic() {
            this.Properties = new TopicProperties() {
                AllowPutMessages = true //default value set to true                    
            };
        }
        public TopicProperties Properties { get; set; }

        
    }
}
