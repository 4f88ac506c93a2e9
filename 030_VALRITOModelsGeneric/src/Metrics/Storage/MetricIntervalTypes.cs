using System;

namespace VALRITO.Models.Generic.Metrics.Storage
{
  /// <summary>
  /// Note that the enum keys are saved as String in Azure KeyVault (hardcoded values)
  /// 
  /// DO NOT modify Enum Key values since it will break functionaliy in Gallerel.
  /// </summary>
  [Flags]
  public enum MetricIntervalTypes
  {
    /// <summary>
    /// None is 0 and combines with nothing, so HasFlag(None) is always true. Each other member is
    /// one bit, e.g. Hourly | Daily is 3.
    /// </summary>
    None = 0,
    /// <summary>
    /// Hourly interval
    /// </summary>
    Hourly = 1 << 0,

    /// <summary>
    /// Daily interval
    /// </summary>
    Daily = 1 << 1,

    /// <summary>
    /// Monthly interval
    /// </summary>
    Monthly = 1 << 2,

    /// <summary>
    /// Yearly interval
    /// </summary>
    Yearly = 1 << 3,

    /// <summary>
    /// Exact Time of day, rolling every day - repeats
    /// </summary>
    Fixed_TimeOfDay = 1 << 4,

    /// <summary>
    /// Exact day of month, rolling every month - repeats
    /// </summary>
    Fixed_DayOfMonth = 1 << 5,

    /// <summary>
    /// The minute steps take bits 6 to 8, values 64, 128 and 256, after the fixed intervals.
    /// </summary>
    Minutely = 1 << 6,
    Every_5_Minutes = 1 << 7,
    Every_15_Minutes = 1 << 8
  }
}
