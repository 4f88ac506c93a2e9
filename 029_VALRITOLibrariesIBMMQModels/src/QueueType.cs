/*
 * Queue kinds with explicit numbers; no member has the value 4 or 5.
 */
namespace VALRITO.Libraries.IBM.MQ.Models
{
    public enum QueueType
    {
        NA = 0,
        Local = 1,
        Model = 2,
        Alias = 3,
        Remote = 6,
        Cluster = 7,
        Topic = 8,        
    }
}
