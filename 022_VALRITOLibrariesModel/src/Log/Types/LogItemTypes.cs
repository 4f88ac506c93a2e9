/*
 * The kinds ILogItem.GetLogItemType returns, 0 to 5; Unknown is 0 and the default.
 */
namespace VALRITO.Libraries.Model.Log.Types
{
    public enum LogItemTypes
    {
        Unknown,
        Comment,

        MonitorEvent,
        Event,
        LogAudit,

        DistributedNotification
    }
}
