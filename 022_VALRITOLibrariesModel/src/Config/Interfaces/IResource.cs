/*
 * Monitored resource: current and previous status codes, error code, log text, application,
 * category, agent, auto-healing list and expected-state codes.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.Interfaces
{
    public interface IResource : IMonitorItem
    {
        Application Application { get; set; }
        List<AutoHealing> AutoHealings { get; set; }
        Category Category { get; set; }
        int ErrorCode { get; set; }
        MonitorStatusCode? ExpectedErrorStatusCode { get; set; }
        MonitorStatusCode? ExpectedOkStatusCode { get; set; }
        /// <summary>
        /// Get-only and non-nullable, unlike the four nullable expected codes per state.
        /// </summary>
        MonitorStatusCode ExpectedStatusCode { get; }
        MonitorStatusCode? ExpectedUnavailableStatusCode { get; set; }
        MonitorStatusCode? ExpectedWarningStatusCode { get; set; }
        string LogText { get; set; }
        int? ResourceId { get; set; }
        MonitorAgent MonitorAgent { get; set; }
        int Status { get; set; }
        MonitorStatusCode StatusCode { get; set; }
        MonitorStatusCode PreviousStatusCode { get; set; }
        /// <summary>
        /// UsingAutoHealing and UsingExpectedState are get-only, so callers cannot set them through
        /// this interface.
        /// </summary>
        bool UsingAutoHealing { get; }
        bool UsingExpectedState { get; }
    }
}
