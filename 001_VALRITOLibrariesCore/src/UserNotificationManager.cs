/*
 * Passes user notification reads and writes to a UserNotifications data context. Reads cover
 * counts and pages (with an inactive flag, a filter and an optional date range) and lookups by id,
 * roles or monitor views; writes are save and delete. It inherits BaseManager only for GetGuid. No
 * method reads or clears the cache, so each call goes to the data context.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Models.Generic.Base.Time;

namespace VALRITO.Libraries.Core
{
    public class UserNotificationManager : Interfaces.BaseManager
    {
        private readonly UserNotifications userNotificationsContext;

        public UserNotificationManager(String connectionString, String currentUser)
            : base(connectionString, currentUser)
        {
            this.userNotificationsContext = new UserNotifications(connectionString, currentUser);
        }

        /// <summary>
        /// dateTimeRange is optional, and null is passed through to the data context.
        /// </summary>
        public virtual int CountAll(Boolean includeInactive, String filter, 
            DateTimeRange dateTimeRange = null)
        {
            return userNotificationsContext.CountAll(includeInactive, filter, dateTimeRange);
        }

        /// <summary>
        /// Takes the same includeInactive, filter and dateTimeRange as CountAll, so the two
        /// together with numberOfItems give a page count. For example, 45 items at 20 per page
        /// gives 3 pages.
        /// </summary>
        public List<UserNotification> GetAll(Boolean includeInactive, int numberOfItems, int page, 
            String filter = "", DateTimeRange dateTimeRange = null, String orderBy = "")
        {
            return this.userNotificationsContext.SelectAll(includeInactive, numberOfItems, page, filter, 
                dateTimeRange, orderBy);
        }

        public UserNotification GetById(int userNotificationId)
        {
            return this.userNotificationsContext.SelectById(userNotificationId);
        }

        public List<UserNotification> GetActiveByRoles(List<Int32> roles)
        {
            return this.userNotificationsContext.SelectActiveByRoles(roles);
        }

        public List<UserNotification> GetAllInactiveWithTimeIntervalConfig()
        {
            return this.userNotificationsContext.SelectAllInactiveWithTimeIntervalConfig();
        }

        public UserNotification Save(UserNotification userNotification, Guid correlationId)
        {
            if (userNotification == null)
            {
                throw new ArgumentNullException("user");
            }

            UserNotification result;

            // A null UserNotificationId selects insert, any other id update. The cache is not
            // touched after either branch.
            if (userNotification.UserNotificationId != null)
            {
                result = this.userNotificationsContext.Update(userNotification, BaseManager.GetGuid(correlationId));
            }
            else
            {
                result = this.userNotificationsContext.Insert(userNotification, BaseManager.GetGuid(correlationId));
            }
            return result;
        }

        public void Delete(UserNotification user, Guid correlationId)
        {
            this.userNotificationsContext.Delete(user, BaseManager.GetGuid(correlationId));
        }

        /// <summary>
        /// Every filter is optional. Null lists, false and a null startsBefore are passed through
        /// for the data context to handle.
        /// </summary>
        public List<UserNotification> GetByMonitorViewIds(List<int> monitorViewIds = null,
            List<int> roleIds = null, Boolean onlyMaintenanceMode = false, DateTime? startsBefore = null)
        {
            return this.userNotificationsContext.SelectByMonitorViewIds(monitorViewIds, roleIds, 
                onlyMaintenanceMode, startsBefore);
        }

    }
}
