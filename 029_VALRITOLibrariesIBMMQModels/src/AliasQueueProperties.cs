/*
 * Queue settings for an alias queue: the name and kind of the object it resolves to, both settable
 * only within this assembly.
 */
using System.Xml.Serialization;

namespace VALRITO.Libraries.IBM.MQ.Models
{
    public class AliasQueueProperties : BaseQueueProperties
    {                
        public string BaseQueueName { get; internal set; }
        public BaseQueueTypeEnum BaseQueueType { get; internal set; }
    }
}
