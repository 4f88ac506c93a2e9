/*
 * Provides data access for roles by calling stored procedures through Dapper, plus direct
 * SqlClient for delete. Reads go through the private Query helper, which folds the joined role and
 * user rows into one Role per RoleId. Insert and Update run inside a TransactionScope. They write
 * the role row first, then reconcile its links to users, Active Directory groups, permissions and
 * message views. Each link set is compared against what was saved before: missing links are
 * inserted, dropped links are deleted. Both methods finish by reloading the role with SelectById,
 * so callers get database state rather than the object they passed in.
 */
using Dapper;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Comparers;
using VALRITO.Libraries.Model.Config.Interfaces;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    public class Roles : Base.DataAccess
    {
        #region public methods

        public Roles(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Selects all roles
        /// </summary>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public IList<Role> SelectAll(bool includeDeleted)
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            return Query("cnfg_Roles_SelectAll", p)
                .ToList();
        }

        /// <summary>
        /// Paged and filtered variant that calls the same procedure as the unpaged overload; page
        /// and numberOfItems are always sent.
        /// </summary>
        public IList<Role> SelectAll(bool includeDeleted, int numberOfItems, int page, string s, string orderBy = "")
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            // A filter that is empty or null is left out so the procedure's own default applies,
            // but a whitespace-only filter is still sent, unlike orderBy below, which is skipped
            // when blank.
            if (!string.IsNullOrEmpty(s))
                p.Add("@s", s);
            if (!string.IsNullOrWhiteSpace(orderBy))
                p.Add("@orderBy", orderBy);

            return Query("cnfg_Roles_SelectAll", p)
                 .ToList();
        }

        /// <summary>
        /// Selects roles filtered by the messageview id
        /// </summary>
        /// <param name="messageViewId"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public List<Role> SelectByMessageViewId(int messageViewId, bool includeDeleted)
        {
            var p = new DynamicParameters();
            p.Add("@messageViewId", messageViewId);
            p.Add("@includeDeleted", includeDeleted);

            return Query("cnfg_Roles_SelectByMessageViewId", p);
        }

        /// <summary>
        /// Selects roles filtered by the userid
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public IList<Role> SelectByUserId(int userId, bool includeDeleted)
        {
            var p = new DynamicParameters();
            p.Add("@userId", userId);
            p.Add("@includeDeleted", includeDeleted);

            return Query("cnfg_Roles_SelectByUserId", p)
                .ToList();
        }

        /// <summary>
        /// Selects roles filtered by the Active Directory group id
        /// </summary>
        /// <param name="activeDirectoryGroupId"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public List<Role> SelectByActiveDirectoryGroupId(int activeDirectoryGroupId, bool includeDeleted)
        {
            var p = new DynamicParameters();
            p.Add("@activeDirectoryGroupId", activeDirectoryGroupId);
            p.Add("@includeDeleted", includeDeleted);

            return Query("cnfg_Roles_SelectByActiveDirectoryGroupId", p)
                .ToList();
        }

        public int CountAllRoles(bool includeDeleted, string filter)
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            if (!string.IsNullOrEmpty(filter))
                p.Add("@s", filter);

            return Count(p, "cnfg_Roles_CountAll");
        }

        /// <summary>
        /// Deletes the role
        /// </summary>
        /// <param name="role"></param>
        public virtual void Delete(Role role, Guid correlationId)
        {
            // Uses explicitly typed SqlParameters and a raw command here instead of
            // DynamicParameters; the command is executed without reading any result.
            var p_roleId = new SqlParameter("@roleId", SqlDbType.Int) { Value = role.RoleId };
            var p_domainUser = new SqlParameter("@domainUser", SqlDbType.VarChar) { Value = currentUser };
            var p_correlationId = new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier) { Value = correlationId };

            using (var conn = GetSqlConnection())
            {
                using (var cmd = GetSqlCommand(conn, "cnfg_Roles_Delete", new List<SqlParameter> { p_roleId, p_domainUser, p_correlationId }))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts the items that don't exist yet, linked to the inserted role,
        /// and returns the items that already existed.
        /// </summary>
        /// <param name="insertedRole"></param>
        /// <returns></returns>
        private ICollection<T> CreateIfNotExists<T>(Role insertedRole, ICollection<T> list, IEqualityComparer<T> comparer, Context_SelectAll<T> context_SelectAll, Context_Insert<T> context_Insert, Guid correlationId)
        {
            // Loads every existing item of this type, deleted ones included, so items that only
            // exist as deleted are not inserted a second time. Only the comparer decides what
            // counts as the same item.
            var all = context_SelectAll(true);
            // Items in list that match nothing in all are new. For example, list {a,b,c} and all
            // {b,x} give except {a,c}, which are inserted, and the method returns {b}.
            var except = list.Except(all, comparer);

            foreach (var item in except)
            {
                dynamic i = item;
                // The dynamic cast lets this generic method set a Roles property on any T; each
                // new item is handed to the insert delegate with Roles holding only the newly
                // inserted role.
                i.Roles = new Collection<Role>() { insertedRole };
                context_Insert(i, correlationId);
            }

            // The result comes from the snapshot taken before the inserts, so it holds only items
            // that already existed. Newly created items are not in it.
            return all
                .Where(au => list.Any(u => comparer.Equals(u, au)))
                .ToList();
        }

        public Role Insert(Role role, Guid correlationId)
        {
            // Permissions is built from the same connection string and user, so its writes run
            // under the ambient transaction opened below.
            var permission = new Permissions(connectionString, currentUser);

            var p = CreateDefaultInsertUpdateParameters(role, correlationId);

            Role insertedRole;

            using (var conn = GetSqlConnection())
            {
                // TransactionScopeOption.Required joins an ambient transaction if one exists. If
                // Complete is not reached because an exception is thrown, disposing the scope does
                // not commit.
                using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
                {
                    // Insert role
                    insertedRole = Query("cnfg_Roles_Insert", p).First();
                    // The insert procedure returns only the stored role, and Query gives it an
                    // empty or joined Users collection. The child collections from the caller are
                    // copied across so the link steps below can see them.
                    insertedRole.Users = role.Users;
                    insertedRole.ActiveDirectoryGroups = role.ActiveDirectoryGroups;
                    insertedRole.Permissions = role.Permissions;
                    insertedRole.MessageViewIds = role.MessageViewIds;

                    // Insert users, active directory groups and roles to permission
                    var users = new Users(connectionString, currentUser);
                    var activeDirectoryGroups = new ActiveDirectoryGroups(connectionString, currentUser);

                    // Users are matched to existing users by domain user name, but Active
                    // Directory groups are matched by id.
                    var user_Comparer = new User_DomainUserNameComparer();
                    var activeDirectoryGroup_Comparer = new ActiveDirectoryGroup_Id_Comparer();

                    // After these two calls, Users and ActiveDirectoryGroups hold only the items
                    // that already existed. The link calls below therefore add role links only for
                    // those; new items carry the role through their own insert.
                    insertedRole.Users = CreateIfNotExists(insertedRole, insertedRole.Users, user_Comparer, users.SelectAll, users.Insert, correlationId);
                    insertedRole.ActiveDirectoryGroups = CreateIfNotExists(insertedRole, insertedRole.ActiveDirectoryGroups, activeDirectoryGroup_Comparer, activeDirectoryGroups.SelectAll, activeDirectoryGroups.Insert, correlationId);

                    // Passing null as the old set makes every listed item count as missing, so
                    // each one is linked to the new role.
                    InsertOrUpdateUsersInRole(insertedRole, null, correlationId);
                    InsertOrUpdateActiveDirectoryGroupsInRole(insertedRole, null, correlationId);
                    insertedRole.Permissions = permission.WithoutTransaction_InsertOrUpdateInRole(insertedRole.RoleId.Value, insertedRole.Permissions, null, correlationId);
                    InsertMessageViewsInRoles(insertedRole, null, correlationId);

                    transactionScope.Complete();
                }
            }

            // Reloads outside the transaction so the returned role reflects what was committed,
            // including users joined by the select procedure.
            return SelectById(insertedRole.RoleId.Value);
        }

        /// <summary>
        /// Shared by Insert and Update; Update adds roleId, isActive and isDeleted on top of these
        /// four parameters.
        /// </summary>
        private DynamicParameters CreateDefaultInsertUpdateParameters(Role role, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@name", role.Name);
            p.Add("@description", role.Description);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            return p;
        }

        /// <summary>
        /// Updates the role and copies all role properties
        /// </summary>
        /// <param name="rol"></param>
        /// <returns></returns>
        public Role Update(Role role, Guid correlationId)
        {
            var users = new Users(connectionString, currentUser);
            var activeDirectoryGroups = new ActiveDirectoryGroups(connectionString, currentUser);
            var permission = new Permissions(connectionString, currentUser);

            var p = CreateDefaultInsertUpdateParameters(role, correlationId);

            // role.RoleId must have a value. Several calls below use RoleId.Value, which throws
            // InvalidOperationException when it is null.
            p.Add("@roleId", role.RoleId);
            p.Add("@isActive", role.IsActive);
            p.Add("@isDeleted", role.IsDeleted);

            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
            {
                // The saved link sets are read before the role row is updated and before any link
                // changes. They are the baseline for the deletes and inserts that follow. Deleted
                // rows are included, so an item present in the database in any state is not linked
                // again.
                var savedUsers = users.SelectByRoleId(role.RoleId.Value, true).ToList();
                var savedActiveDirectoryGroups = activeDirectoryGroups.SelectByRoleId(role.RoleId.Value, true);
                var savedPermissions = permission.SelectByRoles(new List<int> { role.RoleId.Value });
                var savedMessageViews = SelectMessageViewIdsByRoleId(role.RoleId.Value);

                Query("cnfg_Roles_Update", p)
                    .FirstOrDefault();

                // Removed links are deleted before new ones are inserted. Each pair of calls
                // compares the same saved set with the role's current collections, so an item kept
                // in both is neither deleted nor reinserted.
                DeleteUsersInRole(role, savedUsers, correlationId);
                DeleteActiveDirectoryGroupsInRole(role, savedActiveDirectoryGroups, correlationId);
                DeleteMessageViewsInRoles(role, savedMessageViews, correlationId);

                InsertOrUpdateUsersInRole(role, savedUsers, correlationId);
                InsertOrUpdateActiveDirectoryGroupsInRole(role, savedActiveDirectoryGroups, correlationId);
                InsertMessageViewsInRoles(role, savedMessageViews, correlationId);

                // When Permissions is null, the role's saved permissions are left as they are
                // rather than cleared.
                if (role.Permissions != null)
                {
                    permission.WithoutTransaction_Delete(role.Permissions, savedPermissions, correlationId);
                    permission.WithoutTransaction_InsertOrUpdateInRole(role.RoleId.Value, role.Permissions, savedPermissions, correlationId);
                }

                transactionScope.Complete();
            }

            return SelectById(role.RoleId.Value);
        }

        /// <summary>
        /// Restores a role
        /// </summary>
        /// <param name="roleId"></param>
        public void Restore(int roleId, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@roleId", roleId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_Roles_Restore");
        }

        #endregion public methods

        #region methods with transaction

        #region roles in messageviews

        /// <summary>
        /// Only adds links: each role whose id is not found in oldRoles gets a row in the message
        /// view. Roles already linked are left untouched, and null or empty roles does nothing. A
        /// null oldRoles means every role is linked.
        /// </summary>
        internal void WithoutTransaction_InsertOrUpdateRolesInMessageView(int messageViewId, List<Role> roles, List<Role> oldRoles, Guid correlationId)
        {
            if (roles == null || roles.Count == 0)
                return;

            if (oldRoles == null)
                oldRoles = new List<Role>();

            foreach (var role in roles)
            {
                var exists = oldRoles.Contains(role, new Role_Id_Comparer());

                if (!exists)
                    WithoutTransaction_InsertRoleInMessageView(role.RoleId.Value, messageViewId, correlationId);
            }
        }

        internal void WithoutTransaction_DeleteRolesInMessageView(int messageViewId, List<Role> roles, List<Role> oldRoles, Guid correlationId)
        {
            // A null roles list is treated as empty, so every role in oldRoles is unlinked from
            // the message view.
            if (roles == null)
                roles = new List<Role>();

            // Uses the same id comparer as the insert counterpart, so the two calls together move
            // the stored links from oldRoles to roles.
            var deletedItems = oldRoles.Except(roles, new Role_Id_Comparer()).ToList();

            foreach (var role in deletedItems)
            {
                int roleId = role.RoleId.Value;
                WithoutTransaction_DeleteRoleInMessageView(roleId, messageViewId, correlationId);
            }
        }

        internal void WithoutTransaction_InsertRoleInMessageView(int roleId, int messageViewId, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@roleId", roleId);
            p.Add("@messageViewId", messageViewId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_RolesInMessageViews_Insert");
        }

        internal void WithoutTransaction_DeleteRoleInMessageView(int roleId, int messageViewId, Guid correlationId)
        {
            // Only returns early when both ids are zero; if just one is zero, the delete procedure
            // is still called.
            if (roleId == 0 && messageViewId == 0)
                return;

            var p = new DynamicParameters();
            p.Add("@roleId", roleId);
            p.Add("@messageViewId", messageViewId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_RolesInMessageViews_Delete");
        }

        internal void DeleteMessageViewsInRoles(Role role, List<int> oldMessageViewIds, Guid correlationId)
        {
            if (oldMessageViewIds == null)
                oldMessageViewIds = new List<int>();

            var MessageViewIds = role.MessageViewIds ?? new List<int>();
            // Removed message views are the old ids missing from the role. For example, old
            // {1,2,3} and current {2,4} delete the links to 1 and 3.
            var deletedItems = oldMessageViewIds.Except(MessageViewIds).ToList();

            foreach (var item in deletedItems)
            {
                int roleId = role.RoleId.Value;
                WithoutTransaction_DeleteRoleInMessageView(roleId, item, correlationId);
            }
        }

        internal void InsertMessageViewsInRoles(Role role, List<int> oldMessageViewIds, Guid correlationId)
        {
            if (oldMessageViewIds == null)
                oldMessageViewIds = new List<int>();

            var roles = role.MessageViewIds ?? new List<int>();
            // Added message views are the current ids missing from the old set. With old {1,2,3}
            // and current {2,4}, only 4 is inserted. A null old list, as passed from Insert,
            // inserts them all.
            var insertedItems = roles.Except(oldMessageViewIds).ToList();

            int roleId = role.RoleId.Value;

            foreach (var item in insertedItems)
            {
                WithoutTransaction_InsertRoleInMessageView(roleId, item, correlationId);
            }
        }

        /// <summary>
        /// Returns plain ids, not Role objects, and Update compares them with role.MessageViewIds
        /// using default int equality.
        /// </summary>
        private List<int> SelectMessageViewIdsByRoleId(int roleId)
        {
            var p = new DynamicParameters();
            p.Add("@roleId", roleId);

            using (var conn = GetSqlConnection())
            {
                return conn.Query<int>("cnfg_RolesInMessageViews_SelectMessageViewIdsByRoleId", p, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        #endregion roles in messageviews

        #endregion methods with transaction

        #region selectby

        /// <summary>
        /// Gets a role by id
        /// </summary>
        /// <param name="roleId">The role id</param>
        /// <returns></returns>
        [Obsolete("Use SelectById", true)]
        public virtual Role SelectByKey(int? roleId)
        {
            return SelectById(roleId.Value);
        }

        public Role SelectById(int roleId)
        {
            var p = new DynamicParameters();
            p.Add("@roleId", roleId);

            // The procedure is named SelectByKey, but the method is SelectById. It returns null
            // when no role has that id.
            return Query("cnfg_Roles_SelectByKey", p)
                .FirstOrDefault();
        }

        /// <summary>
        /// Gets a role by name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual Role SelectByName(string name)
        {
            var p = new DynamicParameters();
            p.Add("@roleName", name);

            // Returns the first role whose row comes back, or null when there is none.
            return Query("cnfg_Roles_SelectByName", p)
                .FirstOrDefault();
        }

        /// <summary>
        /// Central reader for all role selects. It returns the roles it collects, not the list
        /// Dapper builds, so each role appears once with all its users.
        /// </summary>
        private List<Role> Query(string procedureName, DynamicParameters p)
        {
            Role current = null;
            var roles = new List<Role>();

            using (var conn = GetSqlConnection())
            {
                // Dapper splits each row at the UserId column into a Role and a User and calls the
                // lambda once per row. The rows need to arrive grouped by RoleId, because only
                // consecutive rows with the same id are merged.
                conn.Query<Role, User, Role>(
                    procedureName,
                    (r, u) =>
                    {
                        // A new RoleId starts a new role with a fresh Users collection. For
                        // example, rows (1,u1),(1,u2),(2,null) give role 1 with two users and role
                        // 2 with none.
                        if (current == null || current.RoleId != r.RoleId)
                        {
                            r.Users = new Collection<User>();
                            roles.Add(r);
                            current = r;
                        }

                        // Dapper yields a null User when the user columns are null, as for a role
                        // with no users, so nothing is added in that case.
                        if (u != null)
                            current.Users.Add(u);

                        return current;
                    }, p, splitOn: "UserId", commandType: CommandType.StoredProcedure);
            }

            return roles;
        }

        #endregion selectby

        #region insert/update

        /// <summary>
        /// Deletes all users in the role
        /// </summary>
        /// <param name="rol"></param>
        private void DeleteUsersInRole(Role role, List<User> oldUsers, Guid correlationId)
        {
            // Users in the saved set whose id no longer appears in role.Users have their link to
            // this role removed. The users themselves are not deleted.
            var deletedUsers = oldUsers.Except(role.Users, new User_Id_Comparer());

            // ToList materialises the difference before the loop runs, so the set of users to
            // unlink is fixed up front.
            foreach (var user in deletedUsers.ToList())
            {
                var p = new DynamicParameters();
                p.Add("@userId", user.UserId.Value);
                p.Add("@roleId", role.RoleId.Value);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_UsersInRoles_DeleteByUserIdAndRoleId");
            }
        }

        /// <summary>
        /// Insert or updates users in role and sets role of user
        /// </summary>
        /// <param name="rol"></param>
        private void InsertOrUpdateUsersInRole(Role role, List<User> oldUsers, Guid correlationId)
        {
            // Returns early on a null or empty Users list, so clearing a role's users is handled
            // only by DeleteUsersInRole.
            if (role.Users == null || role.Users.Count == 0)
                return;

            if (oldUsers == null)
                oldUsers = new List<User>();

            foreach (var user in role.Users)
            {
                // A new User_Id_Comparer is built for each user; matching is by UserId only, so a
                // changed user with the same id is not relinked.
                var exists = oldUsers.Contains(user, new User_Id_Comparer());

                if (!exists)
                {
                    var p = new DynamicParameters();
                    p.Add("@userId", user.UserId);
                    p.Add("@roleId", role.RoleId);
                    p.Add("@domainUser", currentUser);
                    p.Add("@correlationId", correlationId);

                    Execute(p, "cnfg_UsersInRoles_Insert");
                }
            }
        }

        /// <summary>
        /// Deletes all users in the role
        /// </summary>
        /// <param name="rol"></param>
        private void DeleteActiveDirectoryGroupsInRole(Role role, List<ActiveDirectoryGroup> oldActiveDirectoryGroups, Guid correlationId)
        {
            // Groups in the saved set whose ActiveDirectoryGroupId is missing from the role's
            // current groups are unlinked from this role.
            var deletedActiveDirectoryGroups = oldActiveDirectoryGroups.Except(role.ActiveDirectoryGroups, new ActiveDirectoryGroup_Id_Comparer());

            foreach (var activeDirectoryGroup in deletedActiveDirectoryGroups.ToList())
            {
                var p = new DynamicParameters();
                p.Add("@activeDirectoryGroupId", activeDirectoryGroup.ActiveDirectoryGroupId.Value);
                p.Add("@roleId", role.RoleId.Value);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_ActiveDirectoryGroupsInRoles_Delete");
            }
        }

        /// <summary>
        /// Insert or updates users in role and sets role of user
        /// </summary>
        /// <param name="rol"></param>
        private void InsertOrUpdateActiveDirectoryGroupsInRole(Role role, List<ActiveDirectoryGroup> oldActiveDirectoryGroups, Guid correlationId)
        {
            // A null or empty group list returns before anything is inserted. Removal of every
            // group is done by DeleteActiveDirectoryGroupsInRole.
            if (role.ActiveDirectoryGroups == null || role.ActiveDirectoryGroups.Count == 0)
                return;

            if (oldActiveDirectoryGroups == null)
                oldActiveDirectoryGroups = new List<ActiveDirectoryGroup>();

            foreach (var activeDirectoryGroup in role.ActiveDirectoryGroups)
            {
                // A group counts as existing when its id matches a saved group, and only groups
                // that are not found get a new link row.
                var exists = oldActiveDirectoryGroups.Contains(activeDirectoryGroup, new ActiveDirectoryGroup_Id_Comparer());

                if (!exists)
                {
                    var p = new DynamicParameters();
                    p.Add("@roleId", role.RoleId);
                    p.Add("@activeDirectoryGroupId", activeDirectoryGroup.ActiveDirectoryGroupId);
                    p.Add("@domainUser", currentUser);
                    p.Add("@correlationId", correlationId);

                    Execute(p, "cnfg_ActiveDirectoryGroupsInRoles_Insert");
                }
            }
        }

        #endregion insert/update

        /// <summary>
        /// Signature that the Insert method groups of the Users and ActiveDirectoryGroups classes
        /// must match when passed to CreateIfNotExists.
        /// </summary>
        private delegate T Context_Insert<T>(T toInsert, Guid correlationId);

        /// <summary>
        /// Signature for the SelectAll method groups passed to CreateIfNotExists; the bool is the
        /// includeDeleted flag, always true there.
        /// </summary>
        private delegate ICollection<T> Context_SelectAll<T>(bool includeDeleted);
    }
}
