/*
 * A warning and error duration pair; each defaults to TimeSpan.Zero when unset.
 */
using System;

namespace Gallerel.MonitoringAgent.Deposco.App.Models.Settings
{
    public class TimeSpanThreshold: ITimeSpanThreshold
    {
        public TimeSpan WarningTimeSpan { get; set; }
        public TimeSpan ErrorTimeSpan { get; set; }
    }
}
