using VALRITO.Libraries.Plugins.Core.AlarmPlugin.Models;

namespace VALRITO.Libraries.Plugins.Core.Alarms.Interfaces
{
    /// <summary>
    /// An alarm plugin that only sends, returning nothing. The distribution variant returns an
    /// AlarmDistribution instead.
    /// </summary>
    public interface IAlarmPlugin : IAlarmPluginBase
    {
        /// <summary>
        /// Method to execute the Alarm
        /// </summary>
        /// <param name="alarm">Alarm Object</param>
        /// <param name="stylesheet">Stylesheet</param>
        /// <param name="settings">Settings for Plugin</param>
        void ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings);

        /// <summary>
        /// Method to execute the Test Alarm. Executing the Call without Updating the Message.
        /// </summary>
        /// <param name="alarm">Alarm Object</param>
        /// <param name="stylesheet">Stylesheet</param>
        /// <param name="settings">Settings for Plugin</param>
        void ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings);
    }
}
