/*
 * Gives callers reads, counts and writes for roles over the Roles data context, which is created
 * from the same connection string and user that are passed to BaseManager. Reads forward directly:
 * the plain forms include deleted roles and the Active forms exclude them. Each write (delete,
 * save, restore) calls InvalidateCache after the context call returns. That drops cached entries
 * under the prefixes for the role, user and Active Directory group managers once roles change.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Core.Extensions;


namespace VALRITO.Libraries.Core
{
    public class RoleManager : BaseManager
    {
        private readonly Roles rolesContext;

        public RoleManager(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
            // Built from the constructor arguments directly rather than from the base class
            // fields.
            rolesContext = new Roles(connectionString, currentUser);
        }

        public IList<Role> GetAllActive()
        {
            return rolesContext.SelectAll(false);
        }

        /// <summary>
        /// s is forwarded as the filter text, together with paging and ordering.
        /// </summary>
        public IList<Role> GetAllActive(int numberOfItems, int page, string s, string orderBy = "")
        {
            return rolesContext.SelectAll(false, numberOfItems, page, s, orderBy);
        }

        public IList<Role> GetAll()
        {
            return rolesContext.SelectAll(true);
        }

        public IList<Role> GetAll(int numberOfItems, int page, string s, string orderBy = "")
        {
            return rolesContext.SelectAll(true,numberOfItems,page,s, orderBy);
        }

        public virtual int CountAllActive(string filter)
        {
            return rolesContext.CountAllRoles(false, filter);
        }

        public virtual int CountAll(string filter)
        {
            return rolesContext.CountAllRoles(true, filter);
        }

        public IList<Role> GetAllByMessageViewId(int messageViewId)
        {
            return rolesContext.SelectByMessageViewId(messageViewId, true);
        }


        public IList<Role> GetAllActiveByMessageViewId(int messageViewId)
        {
            return rolesContext.SelectByMessageViewId(messageViewId, false);
        }

        public List<Role> GetAllByActiveDirectoryGroupId(int activeDirectoryGroupId)
        {
            return rolesContext.SelectByActiveDirectoryGroupId(activeDirectoryGroupId, true);
        }

        public List<Role> GetAllActiveByActiveDirectoryGroupId(int activeDirectoryGroupId)
        {
            return rolesContext.SelectByActiveDirectoryGroupId(activeDirectoryGroupId, false);
        }

        public virtual void Delete(Role role, Guid correlationId)
        {
            rolesContext.Delete(role, GetGuid(correlationId));
            // Runs only after the delete returns; if the context throws, the cache is left as it
            // was.
            InvalidateCache();
        }

        public Role Save(Role role, Guid correlationId)
        {
            // Rejects null before any database work.
            if (role == null)
            {
                throw new ArgumentNullException("Role can not be null on save");
            }

            Role saveRole;

            // A set RoleId means update and a null one means insert; for example, a new role with
            // RoleId null goes to Insert.
            if (role.RoleId.HasValue)
            {
                saveRole = rolesContext.Update(role, GetGuid(correlationId));
            }
            else
            {
                saveRole = rolesContext.Insert(role, GetGuid(correlationId));
            }

            InvalidateCache();
            return saveRole;
        }

        public void Restore(int roleId, Guid correlationId)
        {
            rolesContext.Restore(roleId, GetGuid(correlationId));
            InvalidateCache();
        }


        /// <summary>
        /// Deprecated
        /// </summary>
        [Obsolete("Use GetById")]
        public Role GetByKey(int roleId)
        {
            return GetById(roleId);
        }


        public Role GetById(int roleId)
        {
            return rolesContext.SelectById(roleId);
        }

        public Role GetByName(string name)
        {
            return rolesContext.SelectByName(name);
        }

        /// <summary>
        /// A name counts as free only when SelectByName returns null; any role object that comes
        /// back makes it taken.
        /// </summary>
        public bool IsNameAvailable(string roleName)
        {
            var result = rolesContext.SelectByName(roleName);

            if (result == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each string has the ManagerName_ form that begins cache keys such as the
        /// SearchFieldLinkManager_GetAllBySearchFieldId_ keys, so entries built by those managers
        /// are the ones targeted.
        /// </summary>
        public void InvalidateCache()
        {
            _cache.Invalidate(new List<string>()
            {
                "ActiveDirectoryGroupManager_",
                "RoleManager_",
                "UserManager_",
            });
        }
    }
}
