/*
 * One of the IDisplayFormat shapes; it holds only a format string for days.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Options.DisplayFormat
{
    public class DisplayFormatDay : IDisplayFormat
    {
        public string day { get; set; }
    }
}
