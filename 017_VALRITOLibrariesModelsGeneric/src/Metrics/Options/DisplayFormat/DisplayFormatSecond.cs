/*
 * One of the IDisplayFormat shapes; it holds only a format string for seconds.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Options.DisplayFormat
{
    public class DisplayFormatSecond : IDisplayFormat
    {
        public string second { get; set; }
    }
}
