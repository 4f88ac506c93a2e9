/*
 * Three action outcomes, numbered 0 to 2 by declaration order.
 */
namespace VALRITO.Libraries.Model.Api.v1_0
{
    public enum ActionStatus
    {
        Saved,
        Deleted,
        Cloned,
    }
}
