/*
 * Notification search operators: AND and OR, numbered 1 and 2.
 */
namespace VALRITO.Libraries.Model.Api.v4.NotificationSearch
{
    public enum NotificationSearchLogicalOperator
    {
        AND = 1,
        OR = 2
    }
}
