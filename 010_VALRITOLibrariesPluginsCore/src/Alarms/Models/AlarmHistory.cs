using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Plugins.Core.Alarms.Models
{
    /// <summary>
    /// A history entry that a distribution plugin returns. Its MonitorViewIds link it to monitors.
    /// </summary>
    public class AlarmHistory
    {
        /// <summary>
        /// Historie-Eintrag wird neu erstellt
        /// </summary>
        public DateTimeOffset LogDateTime { get; set; }

        /// <summary>
        /// Status des Historie-Eintrages
        /// </summary>
        public AlarmHistoryStatusCode StatusCode { get; set; }

        /// <summary>
        /// Text des Historie-Eintrages
        /// </summary>
        public string LogText { get; set; }

        /// <summary>
        /// Liste der Monitore die mit dem Historie-Eintrag verknüpft werden sollen
        /// </summary>
        public List<int> MonitorViewIds { get; set; }

        /// <summary>
        /// Erstellt einen Eintrag mit dem Status OK und zeitpunkt UTC now
        /// </summary>
        /// <param name="logText">Optionaler Text der Ausgegeben werden soll</param>
        public static AlarmHistory OK(string logText, List<int> monitorViewIds)
        {
            // The factories stamp the current UTC time and store the given list itself, not a
            // copy; later changes to that list show up in the entry.
            return new AlarmHistory()
            {
                LogDateTime = DateTimeOffset.UtcNow,
                StatusCode = AlarmHistoryStatusCode.OK,
                LogText = logText,
                MonitorViewIds = monitorViewIds
            };
        }

        /// <summary>
        /// Erstellt einen Eintrag mit dem Status Warning und zeitpunkt UTC now
        /// </summary>
        /// <param name="logText">Optionaler Text der Ausgegeben werden soll</param>
        public static AlarmHistory Warning(string logText, List<int> monitorViewIds)
        {
            return new AlarmHistory()
            {
                LogDateTime = DateTimeOffset.UtcNow,
                StatusCode = AlarmHistoryStatusCode.Warning,
                LogText = logText,
                MonitorViewIds = monitorViewIds
            };
        }

        /// <summary>
        /// Erstellt einen Eintrag mit dem Status Error und zeitpunkt UTC now
        /// </summary>
        /// <param name="logText">Optionaler Text der Ausgegeben werden soll</param>
        public static AlarmHistory Error(string logText, List<int> monitorViewIds)
        {
            return new AlarmHistory()
            {
                LogDateTime = DateTimeOffset.UtcNow,
                StatusCode = AlarmHistoryStatusCode.Error,
                LogText = logText,
                MonitorViewIds = monitorViewIds
            };
        }
    }

    /// <summary>
    /// These numbers may be stored or compared, so keep existing values unchanged and add new codes
    /// at the end.
    /// </summary>
    public enum AlarmHistoryStatusCode
    {
        OK = 0,
        Warning = 1,
        Error = 2
    }
}
