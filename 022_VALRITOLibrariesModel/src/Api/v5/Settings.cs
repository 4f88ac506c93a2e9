using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v5
{
    /// <summary>
    /// Website settings information
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Current user model information.
        /// </summary>
        public Config.User CurrentUser { get; set; }

        /// <summary>
        /// List of all permissions the user has.
        /// </summary>
        public List<Config.Permission> UserPermissions { get; set; }

        /// <summary>
        /// Customer name for company/org.
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        /// Environment name for what env the user is logged into.
        /// </summary>
        public string Environment { get; set; }

        /// <summary>
        /// Label color code for environment name.
        /// </summary>
        public string EnvironmentColor { get; set; }
    }
}
