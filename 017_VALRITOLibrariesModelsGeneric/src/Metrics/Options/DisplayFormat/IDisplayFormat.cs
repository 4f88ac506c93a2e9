namespace VALRITO.Libraries.Models.Generic.Metrics.Options.DisplayFormat
{
    /// <summary>
    /// Tick date format for one time unit (one DisplayFormat class per unit).
    /// </summary>
    public interface IDisplayFormat
    {
    }
}
