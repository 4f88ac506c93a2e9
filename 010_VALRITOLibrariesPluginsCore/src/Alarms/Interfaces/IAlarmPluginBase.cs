using VALRITO.Libraries.Plugins.Core.AlarmPlugin.Models;
using System;

namespace VALRITO.Libraries.Plugins.Core.Alarms.Interfaces
{
    /// <summary>
    /// Members shared by every alarm plugin kind. Only AlarmPluginId is settable, so the host can
    /// assign the database id after loading.
    /// </summary>
    public interface IAlarmPluginBase
    {
        /// <summary>
        /// ID of the AlarmPlugin from the database
        /// </summary>
        int AlarmPluginId { get; set; }

        /// <summary>
        /// Unique GUID of the AlarmPlugins
        /// </summary>
        Guid PluginGUID { get; }

        /// <summary>
        /// Version of the AlarmPlugins
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Friendly Name of the AlarmPlugin
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Description of the AlarmPlugin
        /// </summary>
        string Description { get; }
        
        /// <summary>
        /// Settings for the AlarmPlugins
        /// </summary>
        string Settings { get; }

        /// <summary>
        /// Settings Schema of the AlarmPlugins
        /// </summary>
        string SettingsSchema { get; }

        /// <summary>
        /// Plugin is using a Stylesheet
        /// </summary>
        bool UsingStylesheet { get; }

        /// <summary>
        /// Light Model of the selected Stylesheet
        /// </summary>
        LightStylesheet Stylesheet { get; }

        /// <summary>
        /// Method to update the Settings by the Plugin Developer
        /// </summary>
        string UpdateSettings(string settings);
    }
}
