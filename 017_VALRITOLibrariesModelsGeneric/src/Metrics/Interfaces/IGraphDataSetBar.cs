/*
 * Bar-chart data set contract that adds fill, hover and border color strings to the inherited
 * label.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Interfaces
{
	public interface IGraphDataSetBar : IGraphDataSet
    {
        // Fill
        string backgroundColor{ get; set; }
        string hoverBackgroundColor { get; set; }
        string hoverBorderColor { get; set; }
        // Border
        string borderColor { get; set; }
    }
}
