/*
 * One of the IDisplayFormat shapes; it holds only a format string for hours.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Options.DisplayFormat
{
    public class DisplayFormatHour : IDisplayFormat
    {
        public string hour { get; set; }
    }
}
