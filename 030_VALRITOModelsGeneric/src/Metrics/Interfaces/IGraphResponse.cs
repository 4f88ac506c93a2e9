namespace VALRITO.Models.Generic.Metrics.Interfaces
{
  /// <summary>
  /// GraphType has only a getter here, unlike Name, so consumers cannot set it through this
  /// interface.
  /// </summary>
  public interface IGraphResponse
  {
    /// <summary>
    /// The name of the graph
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Type of graph
    /// </summary>
    GraphType GraphType { get; }
  }
}
