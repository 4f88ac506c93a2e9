/*
 * Log severities from DEBUG (0) up to FATAL (4), in increasing order.
 */
namespace VALRITO.Models.Generic.Diagnostics
{
  public enum LogLevel
  {
    DEBUG,

    INFO,

    WARNING,

    ERROR,

    FATAL
  }
}
