/*
 * Alarm triggers: monitor view state (0) or resource state (1).
 */
namespace VALRITO.Libraries.Model.Config
{
    public enum AlarmTriggerTypes
    {
        MonitorViewState,
        ResourceState
    }
}
