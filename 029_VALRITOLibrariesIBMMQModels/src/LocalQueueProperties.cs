/*
 * Local queue settings; MaxDepth is nullable and can be set only within this assembly.
 */
using System.Xml.Serialization;

namespace VALRITO.Libraries.IBM.MQ.Models
{
    public class LocalQueueProperties : BaseQueueProperties
    {
        public int? MaxDepth { get; internal set; }
    }
}
