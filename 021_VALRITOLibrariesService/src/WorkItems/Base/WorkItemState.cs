namespace  VALRITO.Libraries.Service.WorkItems.Base
{
    /// <summary>
    /// Defines all state a <see cref="WorkItem"/> can be in.
    /// </summary>
    public enum WorkItemState
    {
        /// <summary>
        /// Indicates that a <see cref="WorkItem"/> is running.
        /// </summary>
        Running = 0x00,

        /// <summary>
        /// Indicates that a the <see cref="WorkItem"/> is in the process of being stopped.
        /// </summary>
        StopRequested = 0x01,

        /// <summary>
        /// Indicates that a the <see cref="WorkItem"/> is in the process of being suspended.
        /// </summary>
        SuspendRequested = 0x02,

        /// <summary>
        /// Indicates that the <see cref="WorkItem"/> is in the process of finishing the requested task.
        /// </summary>
        Idle = 0x04,

        /// <summary>
        /// The work item has not been started 
        /// </summary>
        Unstarted = 0x08,

        /// <summary>
        /// Indicates that the work item has been stopped. Normal work items are stopped after a single run has finished. A stopped work item cannot be rerun.
        /// </summary>
        Stopped = 0x10,

        /// <summary>
        /// Indicates that the work item has been suspended. Suspended workers can be resumed.
        /// </summary>
        Suspended = 0x40,

        /// <summary>
        /// Other names callers use for the states above.
        /// </summary>
        StopPending = StopRequested,
        Stopping = StopRequested,
        StoppingRequested = StopRequested,
        Stop = Stopped,
        Paused = Suspended
    }
}
