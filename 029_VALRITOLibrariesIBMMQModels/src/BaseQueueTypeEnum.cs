/*
 * Kinds an alias can resolve to; they share the numbers 1 and 8 with QueueType.Local and
 * QueueType.Topic.
 */
namespace VALRITO.Libraries.IBM.MQ.Models
{
    public enum BaseQueueTypeEnum
    {
        Queue = 1,        
        Topic = 8,
    }
}
