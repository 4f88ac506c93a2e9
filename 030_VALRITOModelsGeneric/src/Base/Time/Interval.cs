/*
 * A time-of-day window held as two TimeSpans, where a Start later than End means the window runs
 * past midnight into the next day. IsWithinInterval applies that wrap rule, and both Includes
 * overloads delegate to it. NextStart measures how long until Start comes round again.
 */
using System;

using VALRITO.Models.Generic.Base.Interfances;

namespace VALRITO.Models.Generic.Base.Time
{
    public class Interval : IRange<TimeSpan>
    {
        private TimeSpan _start;
        private TimeSpan _end;

        public Interval() { }

        public Interval(TimeSpan start, TimeSpan end)
        {
            _start = start;
            _end = end;
        }

        #region Properties
        public TimeSpan Start
        {
            get { return _start; }

            set { _start = value; }
        }

        public TimeSpan End
        {
            get { return _end; }

            set { _end = value; }
        }

        /// <summary>
        /// Absolute difference of the two bounds, not the wrapped length: 22:00 to 02:00 gives 20
        /// hours.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                if (_start <= _end)
                {
                    return _end - _start;
                }
                else
                {
                    return _start - _end;
                }
            }
        }
        #endregion Properties
        #region IRange
        public bool Includes(TimeSpan value)
        {
            return IsWithinInterval(value);
        }

        public bool Includes(IRange<TimeSpan> range)
        {
            // A range counts as included when both of its endpoints fall in the window; the time
            // between them is not checked.
            return IsWithinInterval(range.Start) && IsWithinInterval(range.End);
        }
        #endregion IRange

        /// <summary>
        /// With Start 22:00 and End 02:00, both 23:30 and 01:00 are inside and 12:00 is not. Both
        /// bounds are inclusive in either branch.
        /// </summary>
        public bool IsWithinInterval(TimeSpan now)
        {
            if (_start <= _end)
            {
                if (_start <= now && now <= _end)
                {
                    return true;
                }
            }
            else
            {
                // Start is larger than end. End is in the next day compared to start.
                if (_start <= now || now <= _end)
                {
                    // Now is after the start OR now is before the end.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the time left until Start, rolling to the next day once Start has passed. With
        /// Start 08:00, now 06:00 gives 2 hours, now 10:00 gives 24 + 8 - 10 = 22 hours, and now
        /// equal to Start gives zero.
        /// </summary>
        public TimeSpan NextStart(TimeSpan now)
        {
            TimeSpan start;

            if (now < _start)
            {
                start = _start.Subtract(now);
            }
            else if (now > _start)
            {
                TimeSpan day = TimeSpan.FromHours(24);
                day = day.Add(_start);
                start = day.Subtract(now);
            }
            else
            {
                start = new TimeSpan();
            }

            return start;
        }
    }
}
