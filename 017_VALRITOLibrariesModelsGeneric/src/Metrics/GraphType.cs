/*
 * Chart kinds line, bar and pie, numbered 0 to 2 by position.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics
{
	public enum GraphType
    {
        Line,
        Bar,
        Pie
    }
}
