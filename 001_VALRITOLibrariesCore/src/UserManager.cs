/*
 * Manages users through a Users data context and clears related cache entries after each write.
 * Save and Delete call InvalidateCache, which passes the ActiveDirectoryGroupManager_,
 * RoleManager_ and UserManager_ prefixes to the cache's Invalidate. Restore goes through Save, so
 * it clears them too. Only GetByFullName reads through the cache; the other reads query the
 * context directly, and several methods are virtual so subclasses can replace them.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Core.Extensions;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using LazyCache;

namespace VALRITO.Libraries.Core
{
    public class UserManager : Interfaces.BaseManager
    {
        private readonly Users _usersContext;

        public UserManager(String connectionString, String currentUser)
            : base(connectionString, currentUser)
        {
            _usersContext = new Users(connectionString, currentUser);
        }

        public virtual User Save(User user, Guid correlationId)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            User result;

            // A null UserId marks a new user to insert. The cache is cleared after either branch,
            // but not if the write throws.
            if (user.UserId != null)
            {
                result = _usersContext.Update(user, BaseManager.GetGuid(correlationId));
            }
            else
            {
                result = _usersContext.Insert(user, BaseManager.GetGuid(correlationId));
            }
            InvalidateCache();
            return result;
        }

        public virtual int CountAllActive(string filter)
        {
            return _usersContext.CountAll(false, filter);
        }

        public virtual int CountAll(string filter)
        {
            return _usersContext.CountAll(true, filter);
        }

        public virtual IList<User> GetAll()
        {
            return _usersContext.SelectAll(true);
        }

        public virtual IList<User> GetAll(int numberOfItems, int page, string s = "", string orderBy = "")
        {
            return _usersContext.SelectAll(true, numberOfItems, page, s, orderBy);
        }

        public IList<User> GetAllActive()
        {
            return _usersContext.SelectAll(false);
        }

        public IList<User> GetAllActive(int numberOfItems, int page, String s = "", String orderBy = "")
        {
            return _usersContext.SelectAll(false, numberOfItems, page, s, orderBy);
        }

        public virtual IList<User> GetAllByRoleId(Int32 roleId)
        {
            return _usersContext.SelectByRoleId(roleId, true);
        }

        public IList<User> GetAllActiveByRoleId(Int32 roleId)
        {
            return _usersContext.SelectByRoleId(roleId, false);
        }

        public virtual void Delete(User user, Guid correlationId)
        {
            _usersContext.Delete(user, BaseManager.GetGuid(correlationId));
            this.InvalidateCache();
        }

        public User Restore(Int32 key, Guid correlationId)
        {
            // Clears IsDeleted through the ConfigDeletedItem type and saves, so the cache is
            // invalidated as for any save. The key must name an existing user, because the loaded
            // object is used at once.
            var user = GetById(key);
            ((ConfigDeletedItem)user).IsDeleted = false;
            return Save(user, BaseManager.GetGuid(correlationId));
        }

        public User GetById(Int32 userId)
        {
            return _usersContext.SelectById(userId);
        }

        public User GetByFullName(String fullName, Boolean includeDeleted = false)
        {
            if (!fullName.Contains("\\"))
            {
                throw new ArgumentException("Parameter is not a valid full name (domain\\user)");
            }

            // includeDeleted is part of the key, so the two variants are cached separately, for 15
            // seconds each. The key starts with UserManager_, which InvalidateCache covers.
            var cacheKey = $"UserManager_GetByFullName_{fullName}_{includeDeleted}";

            return _cache.GetOrAdd(cacheKey, () =>
            {
                return _usersContext.SelectByFullName(fullName.Split('\\')[1], fullName.Split('\\')[0],
                    includeDeleted);
            }, DateTimeOffset.Now.AddSeconds(15));
        }

        public Boolean IsNameAvailable(String domainUserName)
        {
            if (!domainUserName.Contains("\\"))
            {
                throw new ArgumentException("Parameter is not a valid full name. Format is: (domain\\user)");
            }

            // Passes true, as GetByFullName does for includeDeleted, so a name held by a deleted
            // user counts as taken.
            if (_usersContext.SelectByFullName(domainUserName.Split('\\')[1], domainUserName.Split('\\')[0], true) ==
                null)
            {
                return true;
            }

            return false;
        }

        private void InvalidateCache()
        {
            // Called after each write in this class, so that entries under these prefixes,
            // including GetByFullName's, are not served after a change.
            _cache.Invalidate(new List<String> {
                            "ActiveDirectoryGroupManager_",
                            "RoleManager_",
                            "UserManager_"});
        }
    }
}
