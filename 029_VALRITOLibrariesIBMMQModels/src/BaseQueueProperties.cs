/*
 * Abstract base for per-queue-type settings, holding the put and get permission flags.
 */
using System.Xml.Serialization;

namespace VALRITO.Libraries.IBM.MQ.Models
{
    public abstract class BaseQueueProperties
    {
        public bool AllowPutMessages { get; set; }
        public bool AllowGetMessages { get; set; }
    }
}
