/*
 * Same seven members and values as TimeUnit, yet a distinct type.
 */
namespace VALRITO.Libraries.Model.Config
{
    public enum UnitType
    {
        Seconds,

        Minutes,

        Hours,

        Days,

        Weeks,

        Months,

        Years
    }
}
