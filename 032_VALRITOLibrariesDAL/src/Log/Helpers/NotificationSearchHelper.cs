/*
 * Builds SQL fragments for notification searches over the DistributedNotifications table, aliased
 * [DN], optionally joined to table variables of alarm and monitor-view ids. The constructor loads
 * every mathematical operator once, when the helper is created.
 */
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log.NotificationSearch;
using System.Linq;
using System.Text;

namespace VALRITO.Libraries.DAL.Log.Helpers
{
    internal class NotificationSearchHelper : BaseLogDatabaseHelper
    {
        public NotificationSearchHelper(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
            _mathematicalOperatorsContext = new MathematicalOperators(connectionString, currentUser);
            _mathematicalOperators = _mathematicalOperatorsContext.SelectAll();
        }

        #region Internal Methods
        internal string JoinAlarmsMonitorViews(LogDatabase logDatabase, SearchParameters searchParameters)
        {
            StringBuilder resources = new StringBuilder();

            // Each join is added only when its list has entries, so a null or empty list means no
            // restriction by that kind of id. The query must declare @alarmIds or @monitorViewIds
            // whenever its join is emitted.
            if (searchParameters.Alarms != null && searchParameters.Alarms.Count > 0)
            {
                resources.Append("\r\n JOIN @alarmIds AS [A] ON [A].[Id] = [DN].[AlarmId]");
            }
            if (searchParameters.MonitorViews != null && searchParameters.MonitorViews.Count > 0)
            {
                resources.Append("\r\n JOIN @monitorViewIds AS [MV] ON [MV].[Id] = [DN].[MonitorViewId]");
            }

            return resources.ToString();
        }

        internal string GetLogDatabase_DistributedNotifications(LogDatabase logDatabase)
        {
            return FormatLogDatabaseString(logDatabase, "[DistributedNotifications] AS [DN]");
        }

        #endregion Internal Methods
    }
}
