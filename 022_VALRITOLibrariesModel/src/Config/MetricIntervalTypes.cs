using System;

namespace VALRITO.Libraries.Model.Config
{
    [Flags]
    public enum MetricIntervalTypes
    {
        /// <summary>
        /// None is 0 and sets no interval bits.
        /// </summary>
        None,

        // These values specifies interval type and interval value
        Hourly = 1,
        Daily = 2,
        Monthly = 4,
        Yearly = 8,
        /// <summary>
        /// Fixed kinds are separate bits that can combine with an interval.
        /// </summary>
        Fixed_TimeOfDay = 16,
        Fixed_DayOfMonth = 32,

        /// <summary>
        /// Buckets counted per log point; Hours and Days are the Hourly and Daily bits.
        /// </summary>
        Seconds = 64,
        Minutes = 128,
        Hours = Hourly,
        Days = Daily
    }
}
