namespace VALRITO.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale
{
    /// <summary>
    /// One y axis in the chart's scale options; serialised by its runtime type.
    /// </summary>
    public interface IYAxesScale
    {
    }
}
