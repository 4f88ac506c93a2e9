/*
 * The only member, Alarm, is 0, so a default-initialized value is Alarm.
 */
namespace VALRITO.Libraries.Model.Log
{
    public enum NotificationType
    {
        Alarm
    }
}
