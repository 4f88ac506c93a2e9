/*
 * One of the IDisplayFormat shapes; it holds only a format string for quarters.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Options.DisplayFormat
{
    public class DisplayFormatQuarter : IDisplayFormat
    {
        public string quarter { get; set; }
    }
}
