using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Common.Time
{
    public static class DateTimeHelper
    {
        /// <param name="start">The first DateTime value.</param>
        /// <param name="end">The second DateTime value.</param>
        /// <param name="selectedDay">The selected day of the week (DayOfWeek) to count.</param>
        /// <returns>A count of days of the week.</returns>
        /// <remarks>
        /// This version of the method will include the start date if it is the same day of the week.
        /// </remarks>
        public static int CountDaysOfWeek(DateTime start, DateTime end, DayOfWeek selectedDay)
        {
            // Only the calendar dates are compared, so times of day are ignored. A reversed range
            // counts nothing.
            if (start.Date > end.Date)
            {
                return 0;
            }

            // This is a count of whole days. Each full week contributes exactly one occurrence
            // through the division below.
            var totalDays = (int)end.Date.Subtract(start.Date).TotalDays;
            var dayOfStartDate = start.DayOfWeek;

            // This is the weekday offset of end from start, 0 to 6. It equals the days left over
            // after the full weeks.
            var totalDaysUntilFirstOccurrenceOfSelectedDayOfWeek = (int)end.DayOfWeek - (int)dayOfStartDate;
            if (totalDaysUntilFirstOccurrenceOfSelectedDayOfWeek < 0)
            {
                totalDaysUntilFirstOccurrenceOfSelectedDayOfWeek += 7;
            }
            // This is the offset of the selected weekday from start's weekday, 0 to 6.
            var daysBetweenSelectedDayAndStart = (int)selectedDay - (int)dayOfStartDate;
            if (daysBetweenSelectedDayAndStart < 0)
            {
                daysBetweenSelectedDayAndStart += 7;
            }
            // For example, take a Monday start and the Wednesday nine days later, counting
            // Tuesdays. That gives 9 / 7 = 1 full week, and the leftover offset of 2 reaches
            // Tuesday's offset of 1, so the result is 2.
            var extraDayInRange = totalDaysUntilFirstOccurrenceOfSelectedDayOfWeek < daysBetweenSelectedDayAndStart ? 0 : 1;

            return totalDays / 7 + extraDayInRange;
        }

        /// <summary>
        /// Takes a range of dates, and gets the dates of a day of the week within that range
        /// </summary>
        /// <param name="start">Starting Date</param>
        /// <param name="end">End Date</param>
        /// <param name="selectedDay">Day Of The Week</param>
        /// <returns>A list of Days in date range that matches day of the week</returns>
        public static List<DateTime> DayOfWeekDateTimes(DateTime start, DateTime end, DayOfWeek selectedDay)
        {
            // subtract the dates to get difference in days,used to determine how many loops to run
            var dates = new List<DateTime>();
            // A negative span gives no iterations and an empty list.
            var d = end - start;

            // Runs the loops for the amount of days to check for the matching weekday, add those dates to List
            for (int i = (int)Math.Ceiling(d.TotalDays), j = 0; j < i || (j == i && d.Ticks >= 0 && end.AddDays(-j).Date == start.Date); j++)
            {
                // Subtracts the days and sets a variable to that date
                var daysSubtracted = end.AddDays(-j);

                // checks dayofweek, if match is found then add to the list
                if (daysSubtracted.DayOfWeek == selectedDay)
                {
                    // The time of day is dropped, so the results are pure dates.
                    dates.Add(daysSubtracted.Date);
                }
            }

            // Reverses the dates so that its earlier to later
            dates.Reverse();
            return dates;
        }
    }
}
