/*
 * One of the IDisplayFormat shapes; it holds only a format string for minutes.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Options.DisplayFormat
{
    public class DisplayFormatMinute : IDisplayFormat
    {
        public string minute { get; set; }
    }
}
