namespace VALRITO.Libraries.Service.WorkItems.Base
{
    /// <summary>
    /// Defines the event handler for the <see cref="WorkItem.StateChangeRequested"/> event.
    /// </summary>
    /// <param name="workItemState">The <see cref="WorkItemState"/> the worker was in when the event was raised.</param>
    public delegate void StateChangeRequestListener(WorkItemState workItemState);

    /// <summary>
    /// Defines the event handler for the <see cref="WorkItem.StateChanged"/> event.
    /// </summary>
    /// <param name="workItemState">The <see cref="WorkItemState"/> the worker was in when the event was raised.</param>
    public delegate void StateChangedListener(WorkItemState workItemState);
}
