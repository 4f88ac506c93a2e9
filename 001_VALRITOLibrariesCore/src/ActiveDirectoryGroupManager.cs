/*
 * Manages directory group records through an ActiveDirectoryGroups data context built from the
 * same connection string and user as the base manager. Most reads pass straight through to the
 * context. The unpaged active list and the full-name lookups instead go through the inherited
 * _cache, with short absolute expirations. Save, Delete and Restore (which reuses GetById and
 * Save) call InvalidateCache once the write returns, so cached results do not outlive a change
 * made through this class. Each list and count method passes true to the context for its "all"
 * form and false for its "active" form.
 */
using LazyCache;
using VALRITO.Libraries.Core.Extensions;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
    public class ActiveDirectoryGroupManager : BaseManager
    {
        #region Declaration Section

        /// <summary>
        /// Built once in the constructor; every query and write in this class goes through this
        /// context.
        /// </summary>
        private readonly ActiveDirectoryGroups activeDirectoryGroupContext;

        /// <summary>
        /// Begins with the "ActiveDirectoryGroupManager_" fragment that InvalidateCache passes, as
        /// do the full-name keys built in GetByFullName.
        /// </summary>
        private const string cacheKey_AllActive = "ActiveDirectoryGroupManager_GetAllActive";

        #endregion Declaration Section

        #region Constructors

        public ActiveDirectoryGroupManager(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
            this.activeDirectoryGroupContext = new ActiveDirectoryGroups(connectionString, currentUser);
        }

        #endregion Constructors

        #region Command

        /// <summary>
        /// A group with an id is updated and one without is inserted. The object returned by the
        /// context replaces the argument, so callers should use the return value. Invalidation runs
        /// only after the write returns, so a write that throws leaves the cache as it was.
        /// </summary>
        public virtual ActiveDirectoryGroup Save(ActiveDirectoryGroup activeDirectoryGroup, Guid correlationId)
        {
            if (activeDirectoryGroup == null)
            {
                throw new ArgumentNullException("activeDirectoryGroup must be set");
            }

            if (activeDirectoryGroup.ActiveDirectoryGroupId.HasValue)
            {
                activeDirectoryGroup = this.activeDirectoryGroupContext.Update(activeDirectoryGroup, GetGuid(correlationId));
            }
            else
            {
                activeDirectoryGroup = this.activeDirectoryGroupContext.Insert(activeDirectoryGroup, GetGuid(correlationId));
            }

            InvalidateCache();

            return activeDirectoryGroup;
        }

        #endregion

        #region Queries

        /// <summary>
        /// Passes false to the context; CountAll passes true for the same filter.
        /// </summary>
        public virtual int CountAllActive(string filter)
        {
            return this.activeDirectoryGroupContext.CountAll(false, filter);
        }

        public virtual int CountAll(string filter)
        {
            return this.activeDirectoryGroupContext.CountAll(true, filter);
        }

        public virtual List<ActiveDirectoryGroup> GetAll()
        {
            return this.activeDirectoryGroupContext.SelectAll(true);
        }
        
        public virtual List<ActiveDirectoryGroup> GetAll(int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            return this.activeDirectoryGroupContext.SelectAll(true, numberOfItems, page, filter, orderBy);
        }

        /// <summary>
        /// Cached under cacheKey_AllActive with an absolute expiry 30 seconds after the load.
        /// Within that window, changes made outside this class are not seen; Save, Delete and
        /// Restore clear the entry.
        /// </summary>
        public List<ActiveDirectoryGroup> GetAllActive()
        {
            return _cache.GetOrAdd(cacheKey_AllActive,
                () => this.activeDirectoryGroupContext.SelectAll(false), DateTimeOffset.Now.AddSeconds(30));
        }

        /// <summary>
        /// The paged form is not cached and always goes to the context.
        /// </summary>
        public List<ActiveDirectoryGroup> GetAllActive(int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            return this.activeDirectoryGroupContext.SelectAll(false, numberOfItems, page, filter, orderBy);
        }

        public virtual List<ActiveDirectoryGroup> GetAllByRoleId(int roleId)
        {
            return this.activeDirectoryGroupContext.SelectByRoleId(roleId, true);
        }

        public List<ActiveDirectoryGroup> GetAllActiveByRoleId(int roleId)
        {
            return this.activeDirectoryGroupContext.SelectByRoleId(roleId, false);
        }

        #endregion Queries

        #region Delete

        public virtual void Delete(ActiveDirectoryGroup activeDirectoryGroup, Guid correlationId)
        {
            this.activeDirectoryGroupContext.Delete(activeDirectoryGroup, GetGuid(correlationId));

            InvalidateCache();
        }

        /// <summary>
        /// Loads the group, clears IsDeleted and saves it through Save, which takes the update
        /// branch when the id is set and then invalidates the cache. An unknown id throws a plain
        /// Exception rather than returning null.
        /// </summary>
        public ActiveDirectoryGroup Restore(int id, Guid correlationId)
        {
            var activeDirectoryGroup = GetById(id);

            if (activeDirectoryGroup == null)
            {
                throw new Exception(string.Format("Active Directory Group with Id: {0} does not exist.", id));
            }

            activeDirectoryGroup.IsDeleted = false;

            return this.Save(activeDirectoryGroup, GetGuid(correlationId));
        }

        #endregion Delete

        #region Get By Key

        [Obsolete("Use GetById")]
        public ActiveDirectoryGroup GetByKey(int activeDirectoryGroupId)
        {
            return this.GetById(activeDirectoryGroupId);
        }

        public ActiveDirectoryGroup GetById(int activeDirectoryGroupId)
        {
            return activeDirectoryGroupContext.SelectById(activeDirectoryGroupId);
        }

        #endregion Get By Key

        #region Get By Name

        /// <summary>
        /// The name must contain a backslash, and must not be null because Contains is called on
        /// it. For "DOM\Group", the context gets "Group" and then "DOM". Only the first two pieces
        /// of the split are used. Each distinct full name gets its own cache entry, kept for 15
        /// seconds.
        /// </summary>
        public ActiveDirectoryGroup GetByFullName(string fullName)
        {
            if (!fullName.Contains(@"\"))
            {
                throw new ArgumentException(@"Parameter is not a valid, full name format is: (domain\activeDirectoryGroup)");
            }

            return _cache.GetOrAdd("ActiveDirectoryGroupManager_GetByFullName_" + fullName,
                () => this.activeDirectoryGroupContext.SelectByFullName(fullName.Split('\\')[1], fullName.Split('\\')[0]), DateTimeOffset.Now.AddSeconds(15));
        }

        #endregion Get By Name

        #region Boolean fxs

        /// <summary>
        /// True when no group matches. Follows GetByFullName's rules: a name without a backslash
        /// throws, and a lookup may be answered from cache for up to 15 seconds.
        /// </summary>
        public bool IsNameAvailable(string domainGroupName)
        {
            if (this.GetByFullName(domainGroupName) == null)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Manager Functions

        /// <summary>
        /// Passes three key fragments to the inherited cache's Invalidate extension. The first
        /// fragment begins both kinds of key that this class caches under.
        /// </summary>
        public void InvalidateCache()
        {
            _cache.Invalidate(new List<string>() { "ActiveDirectoryGroupManager_", "RoleManager_", "UserManager_" });
        }

        #endregion Manager Functions
    }
}
