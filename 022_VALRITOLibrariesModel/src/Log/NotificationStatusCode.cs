/*
 * OK, WARNING and ERROR take 0, 1 and 2, so a default value is OK.
 */
namespace VALRITO.Libraries.Model.Log
{
    public enum NotificationStatusCode
    {
        OK, WARNING, ERROR
    }
}
