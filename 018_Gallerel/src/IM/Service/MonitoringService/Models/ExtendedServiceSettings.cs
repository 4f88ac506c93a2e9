/*
 * Adds the work item controller, a maintenance-mode flag and the loaded alarm and custom field
 * plugin lists to the shared service settings. The monitoring work items cast their
 * IServiceSettings to this type. Any other settings object makes their constructors throw an
 * InvalidCastException.
 */
using VALRITO.Libraries.Plugins.Core.Alarms.Interfaces;
using VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;
using VALRITO.Libraries.Service.Models;
using VALRITO.Libraries.Service.WorkItems;
using System.Collections.Generic;

namespace IM.Service.MonitoringService.Models
{
	public class ExtendedServiceSettings : ServiceSettings
	{
		public WorkItemController WorkItemController { get; set; }
		public bool InMaintenanceMode { get; set; }
		public List<IAlarmPluginBase> AlarmPlugins { get; set; }
		public List<ICustomFieldPluginBase> CustomFieldPlugins { get; set; }
	}
}
