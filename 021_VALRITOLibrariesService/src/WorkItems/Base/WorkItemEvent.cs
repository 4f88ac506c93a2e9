/*
 * Auto-reset wait handle that carries the command which woke the work item loop. Each method
 * writes EventType and then sets the handle, which releases one waiter. EventType is a single
 * field, so a command posted before the loop reads the previous one replaces it.
 */
using System.Threading;

namespace VALRITO.Libraries.Service.WorkItems.Base
{
    public sealed class WorkItemEvent : EventWaitHandle
    {
        public WorkItemEventType EventType;

        /// <summary>
        /// runImmiditaly gives the initial signaled state.
        /// </summary>
        public WorkItemEvent(bool runImmiditaly)
            : base(runImmiditaly, EventResetMode.AutoReset)
        {
        }

        public void Stop()
        {
            EventType = WorkItemEventType.Stop;
            Set();
        }

        public void Pause()
        {
            EventType = WorkItemEventType.Pause;
            Set();
        }

        public void Run()
        {
            EventType = WorkItemEventType.Run;
            Set();
        }

        internal void Resume()
        {
            EventType = WorkItemEventType.Resume;
            Set();
        }

        internal void UpdateInterval()
        {
            EventType = WorkItemEventType.UpdateInterval;
            Set();
        }
    }
}
