/*
 * Holds monitor status results per integration. IntegrationMonitorStatus pairs one message view
 * with an optional status code. IntegrationMonitorStatuses keeps a list of MonitorStatus entries
 * and derives per-code counts from it on every read.
 */
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Model.Config
{
    public class IntegrationMonitorStatus
    {
        public IntegrationMonitorStatus()
        {
        }

        public int IntegrationId { get; set; }
        public int MessageViewId { get; set; }
        public MonitorStatusCode? StatusCode { get; set; }
    }

    public class IntegrationMonitorStatuses
    {
        public IntegrationMonitorStatuses()
        {
        }

        public int IntegrationId { get; set; }
        public List<MonitorStatus> MonitorStatuses { get; set; }

        /// <summary>
        /// Each count scans MonitorStatuses again and gives 0 when the list is null. For example,
        /// two OK, one ERROR and one null code give ViewsOk 2, ViewsError 1 and
        /// ViewsNothingToMonitor 1.
        /// </summary>
        public int ViewsOk =>
            MonitorStatuses?.Count(i => i.StatusCode == MonitorStatusCode.OK) ?? 0;

        public int ViewsError =>
            MonitorStatuses?.Count(i => i.StatusCode == MonitorStatusCode.ERROR) ?? 0;

        public int ViewsWarning =>
            MonitorStatuses?.Count(i => i.StatusCode == MonitorStatusCode.WARNING) ?? 0;

        public int ViewsUnavailable =>
            MonitorStatuses?.Count(i => i.StatusCode == MonitorStatusCode.UNAVAILABLE) ?? 0;

        public int ViewsConnectionError =>
            MonitorStatuses?.Count(i => i.StatusCode == MonitorStatusCode.CONNECTION_ERROR) ?? 0;

        public int ViewsNothingToMonitor =>
            MonitorStatuses?.Count(i => !i.StatusCode.HasValue) ?? 0;
    }
}
