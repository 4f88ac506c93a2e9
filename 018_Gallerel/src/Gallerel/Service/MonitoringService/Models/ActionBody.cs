/*
 * Carries three plain string properties, the application, category and resource names, with no
 * behavior.
 */
namespace Gallerel.Service.MonitoringService.Models
{
    public class ActionBody
    {
        public string applicationName { get; set; }
        public string categoryName { get; set; }
        public string resourceName { get; set; }
    }
}
