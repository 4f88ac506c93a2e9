/*
 * Reads and writes user notifications through stored procedures. Most reads and both writes go
 * through QueryMultiSelect with the descriptor list from GetDataToFetch, keyed by
 * UserNotificationId, so each notification comes back with its roles, monitor views, time interval
 * config and time intervals attached. SelectActiveByRoles instead uses the private Query method,
 * which fills in only Roles. Insert and Update build the same parameter set and return the single
 * notification the procedure selects back. Delete only executes its procedure.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Extensions;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Models.Generic.Base.Time;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    public class UserNotifications : DataAccess
    {

        /// <summary>
        /// Built on the first GetDataToFetch call and then reused by every later multi-select on
        /// this instance.
        /// </summary>
        private List<QueryMultiSelectData<UserNotification>> _dataToFetch;

        public UserNotifications(string connectionString, string currentUser) : base(connectionString, currentUser) { }

        public List<UserNotification> SelectAll(bool includeInactive, int numberOfItems, int page, string filter = "", DateTimeRange dateTimeRange = null, string orderBy = "") 
        {
            var parameters = CreateDefaultFilter(includeInactive, filter, dateTimeRange);
            parameters.Add("@numberOfItems", numberOfItems);
            parameters.Add("@page", page);
            // Whitespace-only or empty orderBy leaves @orderBy out of the call entirely, while
            // filter (see CreateDefaultFilter) is only dropped when null or empty.
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                parameters.Add("@orderBy", orderBy);
            }
            // The key selector unwraps UserNotificationId with .Value, so a row whose id is null
            // throws InvalidOperationException.
            return QueryMultiSelect<UserNotification>(parameters, "cnfg_UserNotifications_SelectAll", GetDataToFetch(), i => i.UserNotificationId.Value);
        }

        public List<UserNotification> SelectAllInactiveWithTimeIntervalConfig()
        {
            var parameters = new Dapper.DynamicParameters();
            return QueryMultiSelect<UserNotification>(parameters, "cnfg_UserNotifications_SelectAllInactiveWithTimeIntervalConfig", GetDataToFetch(), i => i.UserNotificationId.Value);
        }

        public List<UserNotification> SelectByMonitorViewIds(List<int> monitorViewIds = null, List<int> roleIds = null, bool onlyMaintenanceMode = false, DateTime? startsBefore = null)
        {
            var parameters = new Dapper.DynamicParameters();
            // Null lists are replaced with empty ones, so both table parameters are always sent,
            // possibly with no rows.
            IdArrayTableType.AddIdTable(parameters, monitorViewIds ?? new List<int>(), "monitorViewIds");
            IdArrayTableType.AddIdTable(parameters, roleIds ?? new List<int>(), "roleIds");
            parameters.Add("@onlyMaintenanceMode", onlyMaintenanceMode);
            parameters.Add("@startsBefore", startsBefore);
            return QueryMultiSelect<UserNotification>(parameters, "cnfg_UserNotifications_SelectByMonitorViewIds", GetDataToFetch(), i => i.UserNotificationId.Value);
        }

        /// <summary>
        /// Shared by SelectAll and CountAll, so a page and its total count are computed from the
        /// same filter parameters.
        /// </summary>
        private static Dapper.DynamicParameters CreateDefaultFilter(bool includeInactive, string filter, DateTimeRange dateTimeRange)
        {
            var parameters = new Dapper.DynamicParameters();
            parameters.Add("@includeInactive", includeInactive);

            if (!string.IsNullOrEmpty(filter))
            {
                parameters.Add("@filter", filter);
            }

            if (dateTimeRange != null)
            {
                // Both ends of the range are sent as DateTime2, which has a wider range and finer
                // precision than SQL datetime.
                parameters.Add("@dateTimeStart", dateTimeRange.Start, DbType.DateTime2);
                parameters.Add("@dateTimeEnd", dateTimeRange.End, DbType.DateTime2);
            }

            return parameters;
        }

        public int CountAll(bool includeInactive, string filter, DateTimeRange dateTimeRange = null)
        {
            var parameters = CreateDefaultFilter(includeInactive, filter, dateTimeRange);
            return this.Count(parameters, "cnfg_UserNotifications_CountAll");
        }

        public List<UserNotification> SelectActiveByRoles(List<int> roleIds)
        {
            var parameters = new Dapper.DynamicParameters();
            IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");
            // Goes through Query, not QueryMultiSelect, so results carry Roles only; monitor views
            // and time interval configs stay unset.
            return this.Query("cnfg_UserNotifications_SelectActiveByRoles", parameters);
        }

        private Dapper.DynamicParameters CreateDefaultInsertUpdateParameters(UserNotification userNotification, Guid correlationId)
        {
            var parameters = new Dapper.DynamicParameters();
            parameters.Add("@title", userNotification.Title);
            parameters.Add("@content", userNotification.Content);
            parameters.Add("@status", userNotification.Status);
            parameters.Add("@isPromoted", userNotification.IsPromoted);
            parameters.Add("@isGlobal", userNotification.IsGlobal);
            parameters.Add("@allMonitorViews", userNotification.AllMonitorViews);
            parameters.Add("@dateTimeStart", userNotification.StartDate, DbType.DateTime2);
            parameters.Add("@dateTimeEnd", userNotification.EndDate, DbType.DateTime2);
            // A notification without a TimeIntervalConfig sends null here rather than throwing.
            parameters.Add("@timeIntervalConfigId", userNotification.TimeIntervalConfig?.TimeIntervalConfigId);

            // A null Roles collection still produces an empty roleIds table, so the parameter is
            // always present.
            var uniqueRoleIds = new List<int>();
            if (userNotification.Roles != null)
            {
                uniqueRoleIds = userNotification.Roles.GetUniqueItemIds().ToList();
            }
            IdArrayTableType.AddIdTable(parameters, uniqueRoleIds, "roleIds");

            var uniqueMonitorViewIds = new List<int>();
            if (userNotification.MonitorViews != null)
            {
                uniqueMonitorViewIds = userNotification.MonitorViews.GetUniqueItemIds().ToList();
            }
            // Monitor view ids are sent under the table name messageViewIds.
            IdArrayTableType.AddIdTable(parameters, uniqueMonitorViewIds, "messageViewIds");

            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            return parameters;
        }
        
        public UserNotification SelectById(int userNotificationId)
        {
            var parameters = new Dapper.DynamicParameters();
            parameters.Add("@userNotificationId", userNotificationId);
            // Returns null when the procedure yields no notification for the id.
            return this.QueryMultiSelect(parameters, "cnfg_UserNotifications_SelectById", GetDataToFetch(), i => i.UserNotificationId.Value).FirstOrDefault();
        }

        public UserNotification Insert(UserNotification userNotification, Guid correlationId)
        {
            var parameters = CreateDefaultInsertUpdateParameters(userNotification, correlationId);
            UserNotification userNotificationInserted;
            // Required joins an ambient transaction if one exists. If Single throws because zero
            // or several notifications come back, Complete is skipped and disposing the scope does
            // not commit.
            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                userNotificationInserted = this.QueryMultiSelect(parameters, "cnfg_UserNotifications_Insert", GetDataToFetch(), i => i.UserNotificationId.Value).Single();
                scope.Complete();
            }
            return userNotificationInserted;
        }

        public UserNotification Update(UserNotification userNotification, Guid correlationId)
        {
            var parameters = CreateDefaultInsertUpdateParameters(userNotification, correlationId);
            // Update is the same parameter set as Insert plus the id; a notification with no id
            // throws InvalidOperationException here.
            parameters.Add("@userNotificationId", userNotification.UserNotificationId.Value);
            UserNotification updated;
            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                updated = this.QueryMultiSelect(parameters, "cnfg_UserNotifications_Update", GetDataToFetch(), i => i.UserNotificationId.Value).Single();
                scope.Complete();
            }
            return updated;
        }

        public virtual void Delete(UserNotification userNotification, Guid correlationId)
        {
            var parameters = new Dapper.DynamicParameters();
            // Unlike Update, the nullable id is passed as is, and no TransactionScope is opened.
            parameters.Add("@userNotificationId", userNotification.UserNotificationId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);
            this.Execute(parameters, "cnfg_UserNotifications_Delete");
        }

        /// <summary>
        /// Groups multi-mapped rows by comparing each row with the previous notification, so it
        /// depends on the procedure returning all rows of one notification consecutively. Example:
        /// rows (1, RoleA), (1, RoleB), (2, no role) give two notifications: the first with Roles A
        /// and B, the second with an empty Roles list.
        /// </summary>
        private List<UserNotification> Query(string procedureName, Dapper.DynamicParameters p)
        {
            UserNotification lastNotification = null;
            List<UserNotification> notificationList = new List<UserNotification>();

            using (var conn = GetSqlConnection())
            {
                // Rows are split into UserNotification and Role at the RoleId column and read
                // buffered with a 300-second command timeout.
                conn.Query<UserNotification, Role, UserNotification>(procedureName, (u, r) =>
                {
                    // A new id starts a new notification, and its Roles list is reset before any
                    // role is added.
                    if (lastNotification == null || lastNotification.UserNotificationId != u.UserNotificationId)
                    {
                        u.Roles = new List<Role>();
                        notificationList.Add(u);
                        lastNotification = u;
                    }
                    // r is null for a notification row that has no role, which leaves an empty
                    // Roles list rather than a null entry.
                    if (r != null)
                    {
                        lastNotification.Roles.Add(r);
                    }
                    return lastNotification;
                }, p, null, true, "RoleId", 300, CommandType.StoredProcedure);
            }

            return notificationList;
        }

        private List<QueryMultiSelectData<UserNotification>> GetDataToFetch()
        {
            if (_dataToFetch != null)
            {
                return this._dataToFetch;
            }

            // The first three readers are left null and only the last one is supplied. It reads a
            // result set of a config id followed by TimeInterval columns split at TimeIntervalId.
            _dataToFetch = MakeReadMethods<UserNotification, Role, MonitorView, TimeIntervalConfig, TimeInterval>(
                null,
                null,
                null,
                (tpl, lvD, g) =>
                {
                    g.Read<int, TimeInterval, int>((timeIntervalConfigId, ti) =>
                    {
                        // Each interval row is checked against every notification loaded so far,
                        // and the interval is appended to every one whose config id matches.
                        foreach (var user in lvD.Values)
                        {
                            if(user.TimeIntervalConfig != null && user.TimeIntervalConfig.TimeIntervalConfigId == timeIntervalConfigId)
                            {
                                // The intervals list is created on the first match, so a config
                                // with no interval rows keeps TimeIntervals null.
                                if(user.TimeIntervalConfig.TimeIntervals == null)
                                {
                                    user.TimeIntervalConfig.TimeIntervals = new List<TimeInterval>();
                                }
                                user.TimeIntervalConfig.TimeIntervals.Add(ti);
                            }
                        }
                        // The mapped value is discarded; the work of this reader is attaching
                        // intervals as a side effect.
                        return 1;
                    }, "TimeIntervalId").ToList(); 
                }
            );

            // Changes the split column of the descriptor at index 1 to MessageViewId; this also
            // lands in the cached list, so every later call uses it.
            _dataToFetch[1].SplitOn = "MessageViewId";

            return this._dataToFetch;
        }
    }
}
