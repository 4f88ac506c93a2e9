/*
 * One of the IDisplayFormat shapes; it holds only a format string for years.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Options.DisplayFormat
{
    public class DisplayFormatYear : IDisplayFormat
    {
        public string year { get; set; }
    }
}
