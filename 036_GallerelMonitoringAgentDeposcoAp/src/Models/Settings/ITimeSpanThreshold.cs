/*
 * Error and warning time spans, both readable and settable, for a settings type.
 */
using System;

namespace Gallerel.MonitoringAgent.Deposco.App.Models.Settings
{
    public interface ITimeSpanThreshold
    {
        TimeSpan ErrorTimeSpan { get; set; }
        TimeSpan WarningTimeSpan { get; set; }
    }
}
