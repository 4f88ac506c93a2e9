using VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models;
using System.Collections.Generic;

namespace VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces
{
    /// <summary>
    /// Extracts custom values from a monitor view.
    /// </summary>
    public interface ICustomFieldPluginMonitorView : ICustomFieldPluginBase
    {
        /// <summary>
        /// Method to extract the custom values
        /// </summary>
        /// <param name="customValue">Custom value</param>
        /// <param name="monitorView">Monitor view</param>
        /// <param name="settings">Settings for Plugin</param>
        /// <returns>Custom values</returns>
        List<CustomValue> ExtractCustomValues(CustomValue customValue, MonitorView monitorView, string settings);
    }
}
