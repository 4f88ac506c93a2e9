using VALRITO.Libraries.Model.Config;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// Provides query support for Permission types
    /// </summary>
    public class PermissionManager
    {
        #region Private variables
        /// <summary>
        /// One permissions context per manager, built with the connection string and user given to
        /// the constructor.
        /// </summary>
        private readonly DAL.Config.Permissions _permissionsContext;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionString">The database connection string used for transactions</param>
        /// <param name="domainUser">A user identity associated for all transactions</param>
        public PermissionManager(string connectionString, string domainUser)
        {
            _permissionsContext = new DAL.Config.Permissions(connectionString, domainUser);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets a list of assigned permissions by object type and object id
        /// </summary>
        /// <param name="objectType"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        public List<Permission> GetByObject(Model.Config.Permissions.PermissionObjectTypes objectType, int objectId)
        {
            // Every method here passes straight through. Empty or null inputs are handled only by
            // the data layer.
            return this._permissionsContext.SelectByObject(objectType, objectId);
        }

        /// <summary>
        /// Gets a list of assigned permissions by role ids
        /// </summary>
        /// <param name="roleIds"></param>
        /// <returns></returns>
        public List<Permission> GetByRoles(List<int> roleIds)
        {
            return this._permissionsContext.SelectByRoles(roleIds);
        }

        /// <summary>
        /// Gets a list of assigned permissions by role ids and object type, object id
        /// </summary>
        /// <param name="roleIds"></param>
        /// <param name="objectType"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        public List<Permission> GetByRolesAndObject(List<int> roleIds, Model.Config.Permissions.PermissionObjectTypes objectType, int objectId)
        {
            return this._permissionsContext.SelectByRolesAndObject(roleIds, objectType, objectId);
        }

        /// <summary>
        /// Gets a list of assigned permissions by role ids and object types
        /// </summary>
        /// <param name="roleIds"></param>
        /// <param name="objectTypes"></param>
        /// <returns></returns>
        public List<Permission> GetByRolesAndObjectTypes(List<int> roleIds, List<Model.Config.Permissions.PermissionObjectTypes> objectTypes)
        {
            return this._permissionsContext.SelectByRolesAndObjectTypes(roleIds, objectTypes);
        }

        #endregion
    }
}
