using VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces
{
    /// <summary>
    /// Shared members of custom field plugins. CustomFieldTypeId is settable so the host can assign
    /// the database id. DefaultCustomValues supplies the starting values from the settings.
    /// </summary>
    public interface ICustomFieldPluginBase
    {
        /// <summary>
        /// ID of the CustomFieldPlugin from the database
        /// </summary>
        int CustomFieldTypeId { get; set; }

        /// <summary>
        /// Unique GUID of the CustomFieldPlugin
        /// </summary>
        Guid PluginGUID { get; }

        /// <summary>
        /// Friendly Name of the CustomFieldPlugin
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Description of the CustomFieldPlugin
        /// </summary>
        string Description { get; }

        /// <summary>
        /// WebSite of the CustomFieldPlugin
        /// </summary>
        string WebSite { get; }

        /// <summary>
        /// Settings for the CustomFieldPlugin
        /// </summary>
        string Settings { get; }

        /// <summary>
        /// Settings Schema of the CustomFieldPlugin
        /// </summary>
        string SettingsSchema { get; }

        /// <summary>
        /// Version of the CustomFieldPlugin
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Method to update the Settings by the Plugin Developer
        /// </summary>
        string UpdateSettings(string settings);

        /// <summary>
        /// Method to get the custom values
        /// </summary>
        /// <param name="settings">settings</param>
        /// <returns>List of the custom values</returns>
        List<CustomValue> DefaultCustomValues(string settings);
    }
}
