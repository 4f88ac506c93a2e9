using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable()]
    [DataServiceKey("UserNotificationId")]
    public class UserNotification : ConfigCreatedChangedItem
    {

        public Int32? UserNotificationId { get; set; }

        [Required]
        [StringLength(256)]
        public string Title { get; set; }

        public string Content { get; set; }

        public UserNotificationStatus Status { get; set; }

        public Boolean IsPromoted { get; set; }

        /// <summary>
        /// Indicates whether a UserNotification is definied as global. A global 
        /// UserNotification will be published to all clients, regardless role and 
        /// MonitorView restrictions.
        /// </summary>
        public Boolean IsGlobal { get; set; }

        /// <summary>
        /// Indicates whether a UserNotification is valid for all MonitorViews in all clients that 
        /// are assigned to a valid role.
        /// </summary>
        public Boolean AllMonitorViews { get; set; }

        /// <summary>
        /// StartDate and EndDate set the window in which the notification can be shown.
        /// </summary>
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public List<Role> Roles { get; set; }

        public List<MonitorView> MonitorViews { get; set; }

        public TimeIntervalConfig TimeIntervalConfig { get; set; }


        #region [ Overrides ]

        public override int? GetItemId()
        {
            return UserNotificationId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.UserNotification;
        }

        #endregion
    }
}
