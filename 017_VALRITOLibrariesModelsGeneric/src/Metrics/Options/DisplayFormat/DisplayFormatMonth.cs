/*
 * One of the IDisplayFormat shapes; it holds only a format string for months.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Options.DisplayFormat
{
    public class DisplayFormatMonth : IDisplayFormat
    {
        public string month { get; set; }
    }
}
