namespace VALRITO.Libraries.Models.Generic.Metrics.Interfaces
{
    /// <summary>
    /// Chart options sent with a chart response; serialised by its runtime type.
    /// </summary>
    public interface IGraphOptions
    {
    }
}
