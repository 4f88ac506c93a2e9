/*
 * Base contract for chart data sets, carrying only a display label.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Interfaces
{
	public interface IGraphDataSet
    {
        string label { get; set; }
    }
}
