using System;
using System.Collections.Generic;
using System.Globalization;

namespace VALRITO.Libraries.Common.Generic
{
    public static class TimeSpans
    {
        public enum DisplayFormat
        {
            /// <summary>"1d 2h 3m 4.5s"</summary>
            Short,
            /// <summary>"1 day, 2 hours, 3 minutes, 4.5 seconds"</summary>
            Complete
        }

        /// <summary>
        /// Cuts the span down to the given number of decimals of a second, e.g. 4.57 s with 1
        /// decimal gives 4.5 s.
        /// </summary>
        public static TimeSpan Floor(TimeSpan span, int decimals)
        {
            var ticksPerUnit = TimeSpan.TicksPerSecond / (long)Math.Pow(10, Math.Max(0, Math.Min(decimals, 7)));
            return TimeSpan.FromTicks(span.Ticks - span.Ticks % ticksPerUnit);
        }

        /// <summary>
        /// Days, hours and minutes that are not zero, then the seconds cut to the given decimals.
        /// The seconds are left out when they are zero and something came before them. A negative
        /// span starts with "-".
        /// </summary>
        public static string ToReadableString(this TimeSpan span, int decimals = 3, DisplayFormat format = DisplayFormat.Short)
        {
            var duration = Floor(span.Duration(), decimals);
            var parts = new List<string>();

            void Add(double value, string unit, string shortUnit)
            {
                var number = value.ToString("0." + new string('#', Math.Max(0, decimals)), CultureInfo.InvariantCulture);
                parts.Add(format == DisplayFormat.Complete ? $"{number} {unit}{(value == 1 ? "" : "s")}" : number + shortUnit);
            }

            if (duration.Days > 0) Add(duration.Days, "day", "d");
            if (duration.Hours > 0) Add(duration.Hours, "hour", "h");
            if (duration.Minutes > 0) Add(duration.Minutes, "minute", "m");

            var seconds = (double)(duration.Ticks % TimeSpan.TicksPerMinute) / TimeSpan.TicksPerSecond;
            if (seconds > 0 || parts.Count == 0) Add(seconds, "second", "s");

            return (span < TimeSpan.Zero ? "-" : "") + string.Join(format == DisplayFormat.Complete ? ", " : " ", parts);
        }
    }
}
