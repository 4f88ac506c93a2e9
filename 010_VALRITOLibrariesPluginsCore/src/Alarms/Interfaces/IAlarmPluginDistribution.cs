using VALRITO.Libraries.Plugins.Core.Alarms.Models;
using VALRITO.Libraries.Plugins.Core.AlarmPlugin.Models;

namespace VALRITO.Libraries.Plugins.Core.Alarms.Interfaces
{
    /// <summary>
    /// Like IAlarmPlugin, but ExecuteAlarm returns an AlarmDistribution. Its History entries carry
    /// status per monitor, and its Exception is logged only when no history exists.
    /// </summary>
    public interface IAlarmPluginDistribution : IAlarmPluginBase
    {
        /// <summary>
        /// Method to execute the Alarm
        /// </summary>
        /// <param name="alarm">Alarm Object</param>
        /// <param name="stylesheet">Stylesheet</param>
        /// <param name="settings">Settings for Plugin</param>
        AlarmDistribution ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings);

        /// <summary>
        /// Method to execute the Test Alarm. Executing the Call without Updating the Message.
        /// </summary>
        /// <param name="alarm">Alarm Object</param>
        /// <param name="stylesheet">Stylesheet</param>
        /// <param name="settings">Settings for Plugin</param>
        AlarmDistribution ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings);
    }
}
