using System;
using Dapper;
using System.Linq;
using VALRITO.Libraries.Model.Config;
using System.Collections.Generic;
using System.Data;
using System.Transactions;
using Microsoft.Data.SqlClient;
using VALRITO.Libraries.Model.Config.Comparers;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.DAL.Base;
using System.Collections.ObjectModel;

namespace VALRITO.Libraries.DAL.Config
{
    public class Users : DataAccess
    {
        public Users(string connectionString, string currentUser) : base(connectionString, currentUser)
        {

        }

        /// <summary>
        /// Retrieve all the User entries in the database.
        /// </summary>
        /// <param name="includeDeleted">Indicates if deleted items should be included in the results.</param>
        /// <returns>A collection of User entries.</returns>
        public IList<User> SelectAll(bool includeDeleted)
        {
            var param = new DynamicParameters();
            param.Add("@includeDeleted", includeDeleted);
            var users = Query("cnfg_Users_SelectAll", param);
            return users.ToList();
        }

        /// <summary>
        /// Retrieve an amount of User entries from the database.
        /// </summary>
        /// <param name="includeDeleted">Indicates if deleted items should be included in the results.</param>
        /// <param name="numberOfItems">Number of items per page.</param>
        /// <param name="page">Retrieves the Nth element of items names.</param>
        /// <param name="filter">Filter applied to names and descriptions.</param>
        /// <param name="orderBy">Order the results by the requested column</param>
        /// <returns>A collection of User entries.</returns>
        public IList<User> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            var param = new DynamicParameters();
            param.Add("@includeDeleted", includeDeleted);
            param.Add("@numberOfItems", numberOfItems);
            param.Add("@page", page);
            if (!string.IsNullOrEmpty(filter))
            {
                param.Add("@s", filter);
            }
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                param.Add("@orderBy", orderBy);
            }
            // The filter and order are sent only when they are non-empty, so the procedure's own
            // defaults apply otherwise. Whitespace-only filters are still sent, but
            // whitespace-only orderBy is not.
            var users = Query("cnfg_Users_SelectAll", param);
            return users.ToList();
        }

        /// <summary>
        /// Returns the total number of items.
        /// </summary>
        /// <param name="includeDeleted">Indicates if deleted items should be included in the results.</param>
        /// <param name="filter">Filter applied to names and descriptions.</param>
        /// <returns>The total number of items.</returns>
        public int CountAll(bool includeDeleted, string filter)
        {
            var param = new DynamicParameters();
            param.Add("@includeDeleted", includeDeleted);
            // Uses the same empty-filter rule as the paged SelectAll, so the count matches the
            // paged results.
            if (!string.IsNullOrEmpty(filter))
            {
                param.Add("@s", filter);
            }

            return Count(param, "cnfg_Users_CountAll");
        }

        /// <summary>
        /// Retrieve all the User entries in the database belonging to the specified role.
        /// </summary>
        /// <param name="roleId">The key of the role.</param>
        /// <param name="includeDeleted">Indicates if deleted items should be included in the results.</param>
        /// <returns>A collection of User entries.</returns>
        public IList<User> SelectByRoleId(int roleId, bool includeDeleted)
        {
            var param = new DynamicParameters();
            param.Add("@roleId", roleId);
            param.Add("@includeDeleted", includeDeleted);

            var users = Query("cnfg_Users_SelectByRoleId", param);
            return users.ToList();
        }

        /// <summary>
        /// Inserts an User entry.
        /// </summary>
        /// <param name="user">The User entry to insert.</param>
        /// <returns>The inserted User entry with its key filled.</returns>
        public virtual User Insert(User user, Guid correlationId)
        {
            var param = new DynamicParameters();
            param.Add("@domain", user.DomainName);
            param.Add("@name", user.UserName);
            param.Add("@description", user.Description);
            param.Add("@mailAddress", user.MailAddress);
            param.Add("@domainUser", currentUser);
            param.Add("@correlationId", correlationId);

            User newUser;
            // The user row and its role rows commit together; if any role insert fails, the new
            // user is rolled back as well.
            using (var ts = new TransactionScope(TransactionScopeOption.Required))
            {
                // First() throws if the procedure returns no row, which aborts the scope before
                // Complete.
                newUser = Query("cnfg_Users_Insert", param).First();

                newUser.Roles = user.Roles;
                InsertOrUpdateRolesInUser(newUser, null, correlationId);

                ts.Complete();
            }

            // Reloads after the scope has been disposed, so the result shows the committed user
            // together with the roles as stored.
            return SelectById(newUser.UserId.Value);
        }

        /// <summary>
        /// Updates an User entry.
        /// </summary>
        /// <param name="user">The User entry to update.</param>
        /// <returns>The updated User entry.</returns>
        public virtual User Update(User user, Guid correlationId)
        {
            var param = new DynamicParameters();
            param.Add("@userId", user.UserId.Value);
            param.Add("@domain", user.DomainName);
            param.Add("@name", user.UserName);
            param.Add("@description", user.Description);
            param.Add("@mailAddress", user.MailAddress);
            param.Add("@isActive", user.IsActive);
            param.Add("@isDeleted", user.IsDeleted);
            param.Add("@domainUser", currentUser);
            param.Add("@correlationId", correlationId);

            using (var ts = new TransactionScope(TransactionScopeOption.Required))
            {
                // The result of the update procedure is discarded; the caller gets the state from
                // the reload that follows.
                Query("cnfg_Users_Update", param).SingleOrDefault();

                var roleDac = new Roles(connectionString, currentUser);
                // Deleted memberships are read too (includeDeleted true), so roles that are
                // already present in any state are not inserted again.
                var oldRoles = roleDac.SelectByUserId(user.UserId.Value, true).ToList();
                // Deletes run before inserts. Both compare against the same oldRoles snapshot, so
                // a role is never both deleted and inserted in one update.
                DeleteRolesInUser(user, oldRoles, correlationId);
                InsertOrUpdateRolesInUser(user, oldRoles, correlationId);

                ts.Complete();
            }

            return SelectById(user.UserId.Value);
        }

        /// <summary>
        /// Removes only the memberships that are in oldRoles but not in the incoming roles,
        /// comparing by RoleId. If user.Roles is null, Except throws and the whole update rolls
        /// back.
        /// </summary>
        private void DeleteRolesInUser(User user, List<Role> oldRoles, Guid correlationId)
        {
            foreach (var role in oldRoles.Except(user.Roles, new Role_Id_Comparer()).ToList())
            {
                var param = new DynamicParameters();
                param.Add("@userId", user.UserId.Value);
                param.Add("@roleId", role.RoleId.Value);
                param.Add("@domainUser", currentUser);
                param.Add("@correlationId", correlationId);

                Execute(param, "cnfg_UsersInRoles_DeleteByUserIdAndRoleId");
            }
        }

        /// <summary>
        /// Adds only roles that are not already present by RoleId, so a role kept across an update
        /// is not inserted twice. With null or empty Roles nothing is inserted. On update,
        /// deletions have already run by then, so an empty list leaves the user with no roles at
        /// all.
        /// </summary>
        private void InsertOrUpdateRolesInUser(User user, List<Role> oldRoles, Guid correlationId)
        {
            if (user.Roles == null || user.Roles.Count == 0)
            {
                return; // Don't allow a user without roles.
            }
            if (oldRoles == null)
            {
                oldRoles = new List<Role>();
            }

            foreach (var role in user.Roles)
            {
                if (!oldRoles.Contains(role, new Role_Id_Comparer()))
                {
                    var param = new DynamicParameters();
                    param.Add("@roleId", role.RoleId);
                    param.Add("@userId", user.UserId);
                    param.Add("@domainUser", currentUser);
                    param.Add("@correlationId", correlationId);

                    Execute(param, "cnfg_UsersInRoles_Insert");
                }
            }
        }

        /// <summary>
        /// Select an User entry given its key.
        /// </summary>
        /// <param name="userId">The User entrie's key.</param>
        /// <returns>The selected User entry or an empty value otherwise.</returns>
        [Obsolete("Use SelectById", true)]
        public virtual User SelectByKey(Nullable<int> userId)
        {
            return SelectById(userId.Value);
        }

        public User SelectById(int userId)
        {
            var param = new DynamicParameters();
            param.Add("@userId", userId);
            // Returns null when no user matches the key.
            return Query("cnfg_Users_SelectByKey", param).FirstOrDefault();
        }

        /// <summary>
        /// Select an User entry given its domain and name.
        /// </summary>
        /// <param name="userName">The User entrie's name.</param>
        /// <param name="domain">The User entrie's domain.</param>
        /// <param name="includeDeleted">Indicates if deleted items should be included in the results.</param>
        /// <returns>The selected User entry or an empty value otherwise.</returns>
        public virtual User SelectByFullName(string userName, string domain, bool includeDeleted = false)
        {
            var param = new DynamicParameters();
            param.Add("@name", userName);
            param.Add("@domain", domain);
            param.Add("@includeDeleted", includeDeleted);
            return Query("cnfg_Users_SelectByDomainAndName", param).FirstOrDefault();
        }

        /// <summary>
        /// Delete the specified User entry from the data base.
        /// </summary>
        /// <param name="user">User entry to delete.</param>
        public virtual void Delete(User user, Guid correlationId)
        {
            // This delete opens its own connection outside any TransactionScope created here, and
            // it does not remove role memberships itself.
            SqlParameter pUserId = new SqlParameter("@userId", SqlDbType.Int) { Value = user.UserId };
            SqlParameter pdomainUser = new SqlParameter("@domainUser", SqlDbType.VarChar) { Value = currentUser };
            SqlParameter pcorrelationId = new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier) { Value = correlationId };

            using (SqlConnection oConn = GetSqlConnection())
            {
                using (SqlCommand oCmd = GetSqlCommand(oConn, "cnfg_Users_Delete", new List<SqlParameter>() {
                    pUserId,
                    pdomainUser,
                    pcorrelationId
                }))
                {
                    oCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Rows arrive one per user-role pair, and Dapper splits each row at the RoleId column. A
        /// new User is started only when UserId changes, so the procedure must return each user's
        /// rows next to each other; if they are interleaved, the same user appears more than once
        /// with its roles split between the copies.
        /// </summary>
        private IEnumerable<User> Query(string procedureName, DynamicParameters p)
        {
            User current = null;
            List<User> users = new List<User>();
            using (var oConn = GetSqlConnection())
            {
                oConn.Query<User, Role, User>(procedureName, (u, r) =>
                {
                    if (current == null || current.UserId != u.UserId)
                    {
                        // DomainUserName is built here, not read from a column. For example Domain
                        // "CORP" and Name "jdoe" give "CORP\jdoe".
                        u.DomainUserName = u.Domain + @"\" + u.Name;
                        u.Roles = new Collection<Role>();
                        users.Add(u);
                        current = u;
                    }

                    // A user without roles comes back with a null Role part, so the user still
                    // gets listed, just with an empty Roles collection.
                    if (r != null)
                    {
                        current.Roles.Add(r);
                    }

                    return current;
                }, p, splitOn: "RoleId", commandType: CommandType.StoredProcedure);
            }
            return users;
        }

        public User GetDBUser()
        {
            // Only DomainUserName is filled in; it holds the login that the connection actually
            // runs as.
            var model = new User();
            using (var connection = GetSqlConnection())
            {
                var command = new SqlCommand()
                {
                    CommandText = "SELECT SYSTEM_USER",
                    CommandType = CommandType.Text,
                    Connection = connection,
                    CommandTimeout = 0
                };
                model.DomainUserName = (string)command.ExecuteScalar();
            }
            return model;
        }
    }
}
