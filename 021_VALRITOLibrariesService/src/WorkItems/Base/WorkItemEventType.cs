/*
 * Enumerates work item event kinds, with None as zero default.
 */
namespace VALRITO.Libraries.Service.WorkItems.Base
{
    public enum WorkItemEventType
    {
        None = 0,

        Run = 1,

        Pause = 2,

        Resume = 3,

        Stop = 4,

        UpdateInterval = 5
    }
}
