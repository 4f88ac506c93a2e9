/*
 * Pairs a resource id with its current and previous monitor status codes, so a status change can
 * be seen.
 */
namespace VALRITO.Libraries.Model.Config
{
    public class ResourceStatus
    {
        public ResourceStatus()
        {
        }

        public int ResourceId { get; set; }
        public MonitorStatusCode StatusCode { get; set; }
        public MonitorStatusCode PreviousStatusCode { get; set; }
    }
}
