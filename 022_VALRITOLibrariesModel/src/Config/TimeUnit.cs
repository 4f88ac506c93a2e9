/*
 * Seven time units, Seconds 0 up to Years 6.
 */
namespace VALRITO.Libraries.Model.Config
{
    public enum TimeUnit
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
