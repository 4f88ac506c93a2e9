/*
 * Wraps one LogViews data context to list, count, fetch, save, delete and restore log views,
 * either across all views or only those reachable through a set of roles. Paged methods pass
 * numberOfItems, page, filter, orderBy and tagIds straight through. The first argument to
 * SelectAll, SelectAllLight and CountAll is true in the plain methods and false in the Active
 * ones. Single views by id and light views by role set are cached under keys beginning with
 * LogViewManager_. Save, Delete and Restore clear that prefix after writing.
 */
using LazyCache;
using VALRITO.Libraries.Core.Extensions;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Core
{
  public class LogViewManager : BaseManager
  {
    /// <summary>
    /// Forwards to GetById, so callers of this old name get the same 15-second cache.
    /// </summary>
    [Obsolete("Use GetById")]
    public LogView GetByKey(int logViewId)
    {
      return GetById(logViewId);
    }

    /// <summary>
    /// Forwards to the role-checked lookup, which throws instead of returning null.
    /// </summary>
    [Obsolete("Use GetByIdForAllowedUser")]
    public LogView GetByKey(int logViewId, int userId)
    {
      return GetByIdForAllowedUser(logViewId, userId);
    }

    /// <summary>
    /// Created once in the constructor; every query and write in this class goes through it.
    /// </summary>
    private readonly LogViews logViewsContext;

    public LogViewManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
      logViewsContext = new LogViews(connectionString, domainUser);
    }

    public List<LogView> GetAll()
    {
      return logViewsContext.SelectAll(true);
    }

    public IList<LogView> GetAll(int numberOfItems, int page, string filter = "", string orderBy = null, List<int> tagIds = null)
    {
      return logViewsContext.SelectAll(true, numberOfItems, page, filter, orderBy, tagIds).ToList();
    }

    public int CountAll(string filter = "", List<int> tagIds = null)
    {
      return logViewsContext.CountAll(true, filter, tagIds);
    }

    public IList<LogView> GetAllActive()
    {
      return logViewsContext.SelectAll(false).ToList();
    }

    public IList<LogView> GetAllActive(int numberOfItems, int page, string filter = "", string orderBy = null, List<int> tagIds = null)
    {
      return logViewsContext.SelectAll(false, numberOfItems, page, filter, orderBy, tagIds).ToList();
    }

    public IList<LogView> GetAllLight(int numberOfItems, int page, string filter = "", string orderBy = null, List<int> tagIds = null)
    {
      return logViewsContext.SelectAllLight(true, numberOfItems, page, filter, orderBy, tagIds).ToList();
    }

    public IList<LogView> GetAllLightActive(int numberOfItems, int page, string filter = "", string orderBy = null, List<int> tagIds = null)
    {
      return logViewsContext.SelectAllLight(false, numberOfItems, page, filter, orderBy, tagIds).ToList();
    }

    public int CountAllActive(string filter = "", List<int> tagIds = null)
    {
      return logViewsContext.CountAll(false, filter, tagIds);
    }

    public LogView GetById(int logViewId)
    {
      // Each id has its own entry that expires 15 seconds after it is added; InvalidateCache
      // removes it sooner.
      return _cache.GetOrAdd(string.Format("LogViewManager_{0}", logViewId), () => logViewsContext.SelectById(logViewId), DateTimeOffset.Now.AddSeconds(15));
    }

    public LogView GetByIdForAllowedUser(int logViewId, int userId)
    {
      // Reads straight from the context and skips the cache, so the role check below sees current
      // role memberships.
      var logView = logViewsContext.SelectById(logViewId);
      if (logView == null)
      {
        throw new ArgumentException("The Log View does not exist");
      }
      // Access is granted when any role attached to the view has a user with this userId; a view
      // with no roles denies everyone.
      if (!logView.Roles.Any(r => r.Users.Any(u => u.UserId == userId)))
      {
        throw new ArgumentException("The current user is not allowed to use the Log View '" + logView.Name + "'");
      }
      return logView;
    }

    public LogView GetByName(string name)
    {
      return logViewsContext.SelectByName(name);
    }

    public List<LogView> GetLogViewsByRoles(List<Role> roles)
    {
      var logViews = new List<LogView>();
      // An empty role list returns an empty list without a query; a null list throws
      // NullReferenceException on Count.
      if (roles.Count > 0)
      {
        logViews = logViewsContext.SelectByRoles(roles.GetUniqueItemIds());
      }
      return logViews;
    }

    public List<LogView> GetLogViewsByRoles(List<Role> roles, int numberOfItems, int page, string filter = "", List<int> tagIds = null)
    {
      var logViews = new List<LogView>();
      if (roles.Count > 0)
      {
        logViews = logViewsContext.SelectByRoles(roles.GetUniqueItemIds(), numberOfItems, page, filter, tagIds);
      }
      return logViews;
    }

    public List<LogView> GetLogViewsLightByRoles(List<Role> roles)
    {
      var logViews = new List<LogView>();
      if (roles.Count > 0)
      {
        // If GetUniqueItemIds yields 3 and 7, the key is LogViewManager_ByRoles_3,7, so each
        // distinct id set gets its own entry, and the shared prefix lets InvalidateCache clear it.
        string roleKeySuffix = string.Join(",", roles.GetUniqueItemIds().Select(a => a.ToString()));
        string key = "LogViewManager_ByRoles_" + roleKeySuffix;
        logViews = _cache.GetOrAdd(key, () => logViewsContext.SelectLightByRoles(roles.GetUniqueItemIds()));
      }
      return logViews;
    }

    public List<LogView> GetLogViewsLightByRoles(List<Role> roles, int numberOfItems, int page, string filter = "", string orderBy = null, List<int> tagIds = null)
    {
      var logViews = new List<LogView>();
      if (roles.Count > 0)
      {
        logViews = logViewsContext.SelectLightByRoles(roles.GetUniqueItemIds(), numberOfItems, page, filter, orderBy, tagIds);
      }
      return logViews.ToList();
    }

    public int CountByRoles(List<Role> roles, string filter = "", List<int> tagIds = null)
    {
      // No roles means no reachable views, so zero is returned without touching the database.
      if (roles.Count == 0)
      {
        return 0;
      }
      return logViewsContext.CountByRoles(roles.GetUniqueItemIds(), filter, tagIds);
    }

    public LogView Save(LogView logView, Guid correlationId)
    {
      // A LogViewId decides between update and insert; the returned entity replaces the argument,
      // so an insert hands back any values the context assigned.
      if (logView.LogViewId.HasValue)
      {
        logView = logViewsContext.Update(logView, GetGuid(correlationId));
      }
      else
      {
        logView = logViewsContext.Insert(logView, GetGuid(correlationId));
      }
      // Cleared after the write so cached lookups do not keep serving the old view.
      InvalidateCache();
      return logView;
    }

    public void InvalidateCache()
    {
      // Every cache key this class builds begins with this prefix.
      _cache.Invalidate("LogViewManager_");
    }

    public void Delete(LogView logView, Guid correlationId)
    {
      logViewsContext.Delete(logView, GetGuid(correlationId));
      InvalidateCache();
    }

    public void Restore(LogView logView, Guid correlationId)
    {
      logViewsContext.Restore(logView, GetGuid(correlationId));
      InvalidateCache();
    }

    public bool IsNameAvailable(string name)
    {
      // A name counts as available only when no view with that name is found.
      if (logViewsContext.SelectByName(name) == null)
      {
        return true;
      }
      return false;
    }
  }
}
