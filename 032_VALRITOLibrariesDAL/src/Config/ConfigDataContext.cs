using System.Linq;
using System.Transactions;
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.DAL.Config
{
    /// <summary>
    /// This class initializes the configuration items like users and roles to be used
    /// in all the libraries so this items can be called without loading them on each data
    /// manager.
    /// </summary>
    public class ConfigDataContext
    {
        private readonly System.Collections.Generic.IEnumerable<User> users;
        private readonly System.Collections.Generic.IEnumerable<Role> roles;

        /// <summary>
        /// Constructor for the libraries data context.
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        /// <param name="currentUser">User currently using the system</param>
        public ConfigDataContext(string connectionString, string currentUser)
        {
            // Both lists are loaded once, here, and never refreshed, so changes to users or roles
            // made later are not seen by this instance.
            var userHandler = new Users(connectionString, currentUser);
            // Users are loaded without deleted entries, but roles are loaded with them.
            users = userHandler.SelectAll(false);
            var roleHandler = new Roles(connectionString, currentUser);
            roles = roleHandler.SelectAll(true);
        }

        /// <summary>
        /// Configuration Users
        /// </summary>
        public IQueryable<User> Users
        {
            get
            {
                // AsQueryable runs in memory over the loaded list; queries never reach the
                // database.
                return users.AsQueryable();
            }
        }

        /// <summary>
        /// Configuration Roles
        /// </summary>
        public IQueryable<Role> Roles
        {
            get
            {
                return roles.AsQueryable();
            }
        }
    }
}
