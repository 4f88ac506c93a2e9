/*
 * Closed range between two DateTime values. Both Includes overloads compare inclusively at each
 * end. Nothing checks that Start is not after End, so a reversed range includes no single value.
 */
using System;

using VALRITO.Models.Generic.Base.Interfances;

namespace VALRITO.Models.Generic.Base.Time
{
    public class DateTimeRange : IRange<DateTime>
    {
        public DateTimeRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        public bool Includes(DateTime value)
        {
            return (Start <= value) && (value <= End);
        }

        public bool Includes(IRange<DateTime> range)
        {
            return (Start <= range.Start) && (range.End <= End);
        }
    }
}
