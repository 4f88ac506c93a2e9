using System.Collections.Generic;

namespace VALRITO.Models.Generic.Metrics.Interfaces
{
  /// <summary>
  /// Non-nullable members default to 0 or false, and strings and lists default to null. Per the
  /// summaries below, an unset lineTension therefore draws straight lines, an unset pointRadius
  /// hides points, and fill stays off. Dash lengths are held as strings, not numbers, so producers
  /// must format them. Lowercase names serialize unchanged under default naming.
  /// </summary>
  public interface IGraphDataSetLine : IGraphDataSet
  {
    /// <summary>
    /// The line fill color.
    /// </summary>
    string backgroundColor { get; set; }

    /// <summary>
    /// Cap style of the line. See MDN. ['butt', 'round', 'square']
    /// </summary>
    string borderCapStyle { get; set; }

    /// <summary>
    /// The line color.
    /// </summary>
    string borderColor { get; set; }

    /// <summary>
    /// Length and spacing of dashes. See MDN.
    /// </summary>
    List<string> borderDash { get; set; }

    /// <summary>
    /// Offset for line dashes. See MDN.
    /// </summary>
    float borderDashOffset { get; set; }

    /// <summary>
    /// Line joint style. See MDN. ['round', 'bevel', 'miter']
    /// </summary>
    string borderJoinStyle { get; set; }

    /// <summary>
    /// The line width (in pixels).
    /// </summary>
    int borderWidth { get; set; }

    /// <summary>
    /// How to fill the area under the line. See area charts.
    /// </summary>
    bool fill { get; set; }

    /// <summary>
    /// Bezier curve tension of the line. Set to 0 to draw straight lines. This option is ignored if monotone cubic interpolation is used.
    /// </summary>
    float lineTension { get; set; }

    /// <summary>
    /// The fill color for points.
    /// </summary>
    string pointBackgroundColor { get; set; }

    /// <summary>
    /// The border color for points.
    /// </summary>
    string pointBorderColor { get; set; }

    /// <summary>
    /// The width of the point border in pixels.
    /// </summary>
    int pointBorderWidth { get; set; }

    /// <summary>
    /// The pixel size of the non-displayed point that reacts to mouse events.
    /// </summary>
    int pointHitRadius { get; set; }

    /// <summary>
    /// Point background color when hovered.
    /// </summary>
    string pointHoverBackgroundColor { get; set; }

    /// <summary>
    /// Point border color when hovered.
    /// </summary>
    string pointHoverBorderColor { get; set; }


    /// <summary>
    /// The width of the point border when hovered, in pixels.
    /// </summary>
    int pointHoverBorderWidth { get; set; }

    /// <summary>
    /// The radius of the point when hovered.
    /// </summary>
    int pointHoverRadius { get; set; }

    /// <summary>
    /// The radius of the point shape. If set to 0, the point is not rendered.
    /// </summary>
    int pointRadius { get; set; }
  }
}
