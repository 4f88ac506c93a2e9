using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Plugins.Core.Alarms.Models
{
    /// <summary>
    /// Ergebnis des Alarms der nach der Ausführung des Distribution-Plugins erstellt wird
    /// </summary>
    public class AlarmDistribution
    {
        /// <summary>
        /// Liste mit Historie-Einträgen die ausgeführt werden sollen
        /// </summary>
        public List<AlarmHistory> History { get; set; }

        /// <summary>
        /// Exception zum loggen.
        /// Wird nur geloggt, wenn keine Historen vorhanden sind
        /// </summary>
        public Exception Exception { get; set; }
    }
}
