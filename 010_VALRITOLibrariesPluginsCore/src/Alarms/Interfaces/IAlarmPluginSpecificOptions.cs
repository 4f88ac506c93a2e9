using VALRITO.Libraries.Plugins.Core.Alarms;
using VALRITO.Libraries.Plugins.Core.AlarmPlugin.Models;

namespace VALRITO.Libraries.Plugins.Core.Alarms.Interfaces
{
    /// <summary>
    /// The same options contract as the distribution variant, but the execute methods return
    /// nothing, so no history is handed back.
    /// </summary>
    public interface IAlarmPluginSpecificOptions : IAlarmPluginBase
    {
        /// <summary>
        /// Plugin is using a SpecificOptions for update within the Alarm
        /// </summary>
        bool UsingSpecificOptions { get; }

        /// <summary>
        /// Settings for the Plugin that can be updated without Major- or Minorversionchange
        /// </summary>
        string SpecificOptions { get; }

        /// <summary>
        /// Settings Schema of the Plugin specificOptions
        /// </summary>
        string SpecificOptionsSchema { get; }

        /// <summary>
        /// Method to update the SpecificOptions by the Plugin Developer
        /// </summary>
        string UpdateSpecificOptions(string specificOptions);

        /// <summary>
        /// Method to execute the Alarm
        /// </summary>
        /// <param name="alarm">Alarm Object</param>
        /// <param name="stylesheet">Stylesheet</param>
        /// <param name="settings">Settings for Plugin</param>
        /// <param name="specificOptions">Settings for Plugin Options</param>
        void ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions);

        /// <summary>
        /// Method to execute the Test Alarm. Executing the Call without Updating the Message.
        /// </summary>
        /// <param name="alarm">Alarm Object</param>
        /// <param name="stylesheet">Stylesheet</param>
        /// <param name="settings">Settings for Plugin</param>
        /// <param name="specificOptions">Settings for Plugin Options</param>
        void ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions);
    }
}
