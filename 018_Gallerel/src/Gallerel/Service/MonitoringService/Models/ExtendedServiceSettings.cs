/*
 * Extends the base service settings with runtime state: the work item controller, a
 * maintenance-mode flag, and the lists of loaded alarm and custom-field plugins. It holds no logic
 * of its own.
 */
using VALRITO.Libraries.Service.Models;
using VALRITO.Libraries.Service.WorkItems;
using VALRITO.Libraries.Plugins.Core.Alarms.Interfaces;
using VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;
using System.Collections.Generic;

namespace Gallerel.Service.MonitoringService.Models
{
    public class ExtendedServiceSettings : ServiceSettings
    {
        public WorkItemController WorkItemController { get; set; }
        public bool InMaintenanceMode { get; set; }
        public List<IAlarmPluginBase> AlarmPlugins { get; set; }
        public List<ICustomFieldPluginBase> CustomFieldPlugins { get; set; }
    }
}
