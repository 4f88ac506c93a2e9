/*
 * Flag set of metric intervals; each member is a distinct bit, so members combine, and Hourly |
 * Daily gives 3.
 */
using System;

namespace VALRITO.Libraries.Models.Generic.Metrics.Storage
{
	/// <summary>
	/// Interval Types
	/// https://crontab.guru/#0_0_*_*_*
	/// </summary>
	[Flags]
    public enum MetricIntervalTypes
    {
        /// <summary>
        /// Because None is 0, HasFlag(None) is true for every value, so test for it with equality
        /// instead.
        /// </summary>
        None = 0,
        Hourly = 1, //0 * * * *
        Daily = 2, //0 0 * * *
        Monthly = 4, // 0 0 1 * *
        Yearly = 8, // 0 0 1 1 *

        //0 24/x * * * : https://docs.microsoft.com/sv-se/azure/azure-monitor/learn/tutorial-log-alert-scheduled-queries
        Fixed_TimeOfDay = 16,

        //0 0 x * * https://docs.microsoft.com/sv-se/azure/azure-monitor/learn/tutorial-log-alert-scheduled-queries
        Fixed_DayOfMonth = 32,
        Minutely = 64, // * * * * *
        Every_5_Minutes = 128, // */5 * * * *
        Every_15_Minutes = 256, // */15 * * * *
    }
}
