using System;

namespace VALRITO.Libraries.Common.Generic
{
    public static class DateTimes
    {
        public enum Unit
        {
            Second,
            Minute,
            Hour,
            Day
        }

        /// <summary>
        /// The start of the second, minute, hour or day the value lies in, of the same Kind. For
        /// example 10:47:12.5 gives 10:00:00 for Unit.Hour.
        /// </summary>
        public static DateTime StartOf(DateTime dateTime, Unit unit)
        {
            long ticksPerUnit;
            switch (unit)
            {
                case Unit.Second: ticksPerUnit = TimeSpan.TicksPerSecond; break;
                case Unit.Minute: ticksPerUnit = TimeSpan.TicksPerMinute; break;
                case Unit.Hour: ticksPerUnit = TimeSpan.TicksPerHour; break;
                default: ticksPerUnit = TimeSpan.TicksPerDay; break;
            }

            return new DateTime(dateTime.Ticks - dateTime.Ticks % ticksPerUnit, dateTime.Kind);
        }

        /// <summary>
        /// The microseconds past the millisecond, 0 to 999.
        /// </summary>
        public static int Microseconds(this DateTimeOffset value)
        {
            return (int)(value.Ticks % TimeSpan.TicksPerMillisecond / 10);
        }

        /// <summary>
        /// The nanoseconds past the microsecond, 0 to 900 (a tick is 100 ns).
        /// </summary>
        public static int Nanoseconds(this DateTimeOffset value)
        {
            return (int)(value.Ticks % 10 * 100);
        }
    }
}
