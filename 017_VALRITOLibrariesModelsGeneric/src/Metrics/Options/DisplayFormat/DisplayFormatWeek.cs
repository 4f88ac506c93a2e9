/*
 * One of the IDisplayFormat shapes; it holds only a format string for weeks.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Options.DisplayFormat
{
    public class DisplayFormatWeek : IDisplayFormat
    {
        public string week { get; set; }
    }
}
