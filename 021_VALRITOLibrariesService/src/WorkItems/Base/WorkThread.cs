/*
 * Pairs a work item with the thread that runs its ThreadProcess, forming one entry in the
 * controller's registry.
 */
using System.Threading;

namespace VALRITO.Libraries.Service.WorkItems.Base
{
    public class WorkThread
    {
        public WorkThread(WorkItem workItem, Thread thread)
        {
            WorkItem = workItem;
            Thread = thread;
        }

        public Thread Thread { get; set; }

        public WorkItem WorkItem { get; set; }
    }
}
