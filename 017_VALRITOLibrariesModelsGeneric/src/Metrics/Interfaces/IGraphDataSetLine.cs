using System.Collections.Generic;

namespace VALRITO.Libraries.Models.Generic.Metrics.Interfaces
{
	/// <summary>
	/// Line dataset styling; names stay lower-case to match the JSON.
	/// </summary>
	public interface IGraphDataSetLine : IGraphDataSet
    {
        // Fill
        string backgroundColor { get; set; }
        // Border
        string borderCapStyle { get; set; }
        string borderColor { get; set; }
        List<string> borderDash { get; set; }
        /// <summary>
        /// Float, since dash offsets may be fractional.
        /// </summary>
        float borderDashOffset { get; set; }
        string borderJoinStyle { get; set; }
        int borderWidth { get; set; }

        bool fill { get; set; }
        /// <summary>
        /// Bezier curve tension of the line. Set to 0 to draw straightlines. This option is ignored if monotone cubic interpolation is used.
        /// </summary>
        float lineTension { get; set; }
        
        string pointBackgroundColor { get; set; }
        string pointBorderColor { get; set; }
        int pointBorderWidth { get; set; }

        int pointHitRadius { get; set; }
        string pointHoverBackgroundColor { get; set; }
        string pointHoverBorderColor { get; set; }
        int pointHoverBorderWidth { get; set; }
        int pointHoverRadius { get; set; }
        int pointRadius { get; set; }
    }
}
