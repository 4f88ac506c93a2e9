/*
 * Service base whose static field fetches the shared WorkItemController instance at type
 * initialization; the constructor only forwards the service name.
 */
using VALRITO.Libraries.Service.WorkItems;

namespace VALRITO.Libraries.Service
{
    public abstract class WorkItemControllerServiceBase : SimpleServiceBase
    {
        private static readonly WorkItemController leader = WorkItemController.Instance;

        public WorkItemControllerServiceBase(string serviceName) : base(serviceName)
        {
        }
    }
}
