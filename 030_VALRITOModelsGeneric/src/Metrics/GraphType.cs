/*
 * Chart kinds line, bar and pie, numbered 0 to 2 by declaration order.
 */
namespace VALRITO.Models.Generic.Metrics
{
  public enum GraphType
  {
    Line,

    Bar,

    Pie
  }
}
