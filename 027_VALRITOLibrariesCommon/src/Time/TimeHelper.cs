/*
 * Converts a seconds value to milliseconds, throwing ArgumentOutOfRangeException when multiplying
 * by 1000 would exceed double.MaxValue.
 */
using System;

namespace VALRITO.Libraries.Common.Time
{
    public static class TimeHelper
    {
        /// <summary>
        /// Converts a given time in seconds to milliseconds.
        /// </summary>
        public static double SecondsToMilliseconds(double seconds)
        {
            // Comparing against the limit divided by 1000 tests before multiplying; 2e305 seconds
            // exceeds about 1.8e305 and throws.
            if (seconds > double.MaxValue / 1000)
            {
                throw new ArgumentOutOfRangeException(
                    $"Can't convert Seconds to Milliseconds due to a too large input number ({seconds})");
            }

            return seconds * 1000;
        }
    }
}
