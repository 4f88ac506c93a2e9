/*
 * Holds three string names, for a resource, a category and an application.
 */
namespace IM.Service.MonitoringService.Models
{
	public class ActionBody
	{
		public string resourceName { get; set; }
		public string categoryName { get; set; }
		public string applicationName { get; set; }
	}
}
