namespace VALRITO.Models.Generic.Metrics.Interfaces
{
  /// <summary>
  /// Colors are plain strings, and nothing here checks their format. The lowercase names serialize
  /// unchanged by default.
  /// </summary>
  public interface IGraphDataSetBar : IGraphDataSet
  {
    /// <summary>
    /// The fill color of the bars.
    /// </summary>
    string backgroundColor { get; set; }

    /// <summary>
    /// The fill color of the bars when hovered.
    /// </summary>
    string hoverBackgroundColor { get; set; }

    /// <summary>
    /// The stroke color of the bars when hovered.
    /// </summary>
    string hoverBorderColor { get; set; }

    /// <summary>
    /// The bar stroke color.
    /// </summary>
    string borderColor { get; set; }
  }
}
