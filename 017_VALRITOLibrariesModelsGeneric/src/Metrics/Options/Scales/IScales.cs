namespace VALRITO.Libraries.Models.Generic.Metrics.Options.Scales
{
    /// <summary>
    /// The chart's axis scales (x, y or both); serialised by its runtime type.
    /// </summary>
    public interface IScales
    {
    }
}
