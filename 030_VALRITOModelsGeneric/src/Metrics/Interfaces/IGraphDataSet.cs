namespace VALRITO.Models.Generic.Metrics.Interfaces
{
  /// <summary>
  /// The lowercase member names serialize unchanged under the default naming.
  /// </summary>
  public interface IGraphDataSet
  {
    /// <summary>
    /// The label for the dataset which appears in the legend and tooltips.
    /// </summary>
    string label { get; set; }
  }
}
