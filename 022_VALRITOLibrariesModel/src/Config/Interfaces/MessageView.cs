using VALRITO.Libraries.Model.Config.Permissions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Model.Config.Interfaces
{
    /// <summary>
    /// View definition that also carries the user's permissions and the data the view lists.
    /// </summary>
    public abstract class MessageView : StandardItem
    {
        /// <summary>
        /// the primary key of the view, it could also serve as a view type  or rolid  
        /// </summary>
        /// <value>
        /// The messageviewid.
        /// </value>
        [JsonIgnore]
        public int? MessageViewId { get; set; }

        public MessageViewType MessageViewType { get; set; }
        public List<Permission> UserPermissions { get; set; }

        /// <summary>
        /// Determines whether [is permitted] [the specified object type].
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="objectId">The object identifier.</param>
        /// <returns>
        ///   <c>true</c> if [is permitted] [the specified object type]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsPermitted(PermissionObjectTypes objectType, int? objectId = null)
        {
            // All permission checks go through Permission.IsPermitted on UserPermissions. A null
            // objectId asks about the object type as a whole.
            return Permission.IsPermitted(UserPermissions, objectType, objectId);
        }

        #region View Settings

        public CustomizedColumsConfigurationType ShowCustomizedColumns { get; set; }
        public List<DisplayField> CustomizedColumns { get; set; }
        public DisplayFieldConfiguration CustomizedColumnsDisplayFieldConfiguration { get; set; }

        #endregion

        #region Configuration
        public List<Integration> Integrations { get; set; }
        public List<Role> Roles { get; set; }
        #endregion

        #region Article

        public List<ArticleTag> Tags { get; set; }

        #endregion
    }
}
