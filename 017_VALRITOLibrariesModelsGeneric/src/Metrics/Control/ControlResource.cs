/*
 * Names one resource, with its category and application, for a graph action to chart.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Control
{
    public class ControlResource
    {
        public string Name { get; set; }

        public string CategoryName { get; set; }
        public string ApplicationName { get; set; }
    }
}
