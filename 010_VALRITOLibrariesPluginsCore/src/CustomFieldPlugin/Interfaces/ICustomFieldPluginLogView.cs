using VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models;
using System.Collections.Generic;

namespace VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces
{
    /// <summary>
    /// Extracts custom values from an event message.
    /// </summary>
    public interface ICustomFieldPluginLogView : ICustomFieldPluginBase
    {
        /// <summary>
        /// Method to extract the custom values
        /// </summary>
        /// <param name="customValue">Custom value</param>
        /// <param name="eventMessage">Event message</param>
        /// <param name="settings">Settings for Plugin</param>
        /// <returns>Custom values</returns>
        List<CustomValue> ExtractCustomValues(CustomValue customValue, EventMessage eventMessage, string settings);
    }
}
