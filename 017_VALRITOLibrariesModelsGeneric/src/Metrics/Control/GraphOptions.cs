/*
 * Gives a graph a name and a time range, kept as free text.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Control
{
    public class GraphOptions
    {
        public string Name { get; set; }
        public string TimeRange { get; set; }
    }
}
