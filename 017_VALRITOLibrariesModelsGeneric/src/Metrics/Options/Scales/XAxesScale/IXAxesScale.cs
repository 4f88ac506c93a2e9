namespace VALRITO.Libraries.Models.Generic.Metrics.Options.Scales.XAxesScale
{
    /// <summary>
    /// One x axis in the chart's scale options; serialised by its runtime type.
    /// </summary>
    public interface IXAxesScale
    {
    }
}
