using VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models;
using System.Collections.Generic;

namespace VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces
{
    /// <summary>
    /// Extracts custom values from a repository item.
    /// </summary>
    public interface ICustomFieldPluginRepository : ICustomFieldPluginBase
    {
        /// <summary>
        /// Method to extract the custom values
        /// </summary>
        /// <param name="customValue">Custom value</param>
        /// <param name="repositoryItem">Repository item</param>
        /// <param name="settings">Settings for Plugin</param>
        /// <returns>Custom values</returns>
        List<CustomValue> ExtractCustomValues(CustomValue customValue, IRepositoryItem repositoryItem, string settings);
    }
}
