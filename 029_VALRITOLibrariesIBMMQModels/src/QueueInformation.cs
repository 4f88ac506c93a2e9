/*
 * Queue details whose Properties holds whichever BaseQueueProperties subclass matches the queue.
 */
using System.Xml.Serialization;

namespace VALRITO.Libraries.IBM.MQ.Models
{
    public class QueueInformation : BaseInformation
    {
        public BaseQueueProperties Properties { get; set; }
    }
}
