using LazyCache;
using System;
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Core.Extensions;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Extensions;
using VALRITO.Libraries.Model.Config.Permissions;
using VALRITO.Libraries.Model.Queries;
using VALRITO.Libraries.Model.Queries.Interfaces;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// Manager for monitor views over one data-access context bound to the connection string and
    /// user given at construction. Only GetById is cached, and every save, delete or restore
    /// through this class drops that cache.
    /// </summary>
    public class MonitorViewManager : BaseManager
    {
        #region Private variables
        private readonly DAL.Config.MonitorViews _monitorViewsContext;
        #endregion

        #region Constructor

        public MonitorViewManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
        {
            _monitorViewsContext = new DAL.Config.MonitorViews(_connectionString, _currentUser);
        }

        #endregion

        #region Public methods

        public List<MonitorView> Get(ItemSelect select, List<IQueryWhere> queryWhere, OrderedPagedResult limitResult)
        {
            return _monitorViewsContext.Select(select, queryWhere, limitResult);
        }

        public int Count(List<IQueryWhere> queryWhere)
        {
            return _monitorViewsContext.Count(queryWhere);
        }

        /// <summary>
        /// Returns all MonitorViews included deleted
        /// </summary>
        /// <returns></returns>
        public IList<MonitorView> GetAll()
        {
            return _monitorViewsContext.SelectAll(true).ToList();
        }

        /// <summary>
        /// Returns all MonitorViews included deleted
        /// </summary>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="statusCode"></param>
        /// <param name="integrationId"></param>
        /// <param name="orderBy"></param>
        /// <param name="tagIds"></param>
        /// <returns></returns>
        public IList<MonitorView> GetAll(int numberOfItems, int page, string filter = "", int? statusCode = null, int? integrationId = null, string orderBy = null, List<int> tagIds = null)
        {
            return _monitorViewsContext.SelectAll(true, numberOfItems, page, filter, statusCode, integrationId, orderBy, tagIds).ToList();
        }

        /// <summary>
        /// Gets all active monitorViews, (no deleted)
        /// </summary>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="statusCode"></param>
        /// <param name="integrationId"></param>
        /// <param name="orderBy"></param>
        /// <param name="tagIds"></param>
        /// <returns></returns>
        public IList<MonitorView> GetAllActive(int numberOfItems, int page, string filter = "", int? statusCode = null, int? integrationId = null, string orderBy = null, List<int> tagIds = null)
        {
            return _monitorViewsContext.SelectAll(false, numberOfItems, page, filter, statusCode, integrationId, orderBy, tagIds).ToList();
        }

        /// <summary>
        /// Returns all MonitorViews light included deleted
        /// </summary>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="statusCode"></param>
        /// <param name="integrationId"></param>
        /// <param name="orderBy"></param>
        /// <param name="tagIds"></param>
        /// <returns></returns>
        public IList<MonitorView> GetAllLight(int numberOfItems, int page, string filter = "", int? statusCode = null, int? integrationId = null, string orderBy = null, List<int> tagIds = null)
        {
            return _monitorViewsContext.SelectAllLight(true, numberOfItems, page, filter, statusCode, integrationId, orderBy, tagIds).ToList();
        }

        /// <summary>
        /// Gets all active monitorViews light, (no deleted)
        /// </summary>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="statusCode"></param>
        /// <param name="integrationId"></param>
        /// <param name="orderBy"></param>
        /// <param name="tagIds"></param>
        /// <returns></returns>
        public IList<MonitorView> GetAllLightActive(int numberOfItems, int page, string filter = "", int? statusCode = null, int? integrationId = null, string orderBy = null, List<int> tagIds = null)
        {
            return _monitorViewsContext.SelectAllLight(false, numberOfItems, page, filter, statusCode, integrationId, orderBy, tagIds).ToList();
        }

        /// <summary>
        /// Returns the provided MonitorViewIds with the lightweight MonitorView object 
        /// </summary>
        /// <param name="monitorViewIds"></param>
        /// <returns></returns>
        public List<MonitorView> GetAllLightByIds(List<int> monitorViewIds)
        {
            return _monitorViewsContext.GetAllLightByIds(monitorViewIds).ToList();
        }

        /// <summary>
        /// Returns all monitorviews with the specified MonitorAgentId
        /// </summary>
        /// <param name="monitorAgentId"></param>
        /// <param name="includeDeleted"></param>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public IList<MonitorView> GetAllByMonitorAgentId(int monitorAgentId, bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = null)
        {
            return _monitorViewsContext.SelectAllByMonitorAgentId(monitorAgentId, includeDeleted, numberOfItems, page, filter, orderBy).ToList();
        }

        /// <summary>
        /// Counts all MonitorViews with the specified MonitorAgentId
        /// </summary>
        /// <returns></returns>
        public int CountAllByMonitorAgentId(int monitorAgentId, bool includeDeleted, string filter = "")
        {
            return _monitorViewsContext.CountAllByMonitorAgentId(monitorAgentId, includeDeleted, filter);
        }

        /// <summary>
        /// Counts all MonitorViews included deleted
        /// </summary>
        /// <returns></returns>
        public int CountAll(string filter = "", int? statusCode = null, int? integrationId = null, List<int> tagIds = null)
        {
            return _monitorViewsContext.CountAll(true, filter, statusCode, integrationId, tagIds);
        }

        /// <summary>
        /// Counts all active MonitorViews  
        /// </summary>
        /// <returns></returns>
        public int CountAllActive(string filter = "", int? statusCode = null, int? integrationId = null, List<int> tagIds = null)
        {
            return _monitorViewsContext.CountAll(false, filter, statusCode, integrationId, tagIds);
        }

        /// <summary>
        /// Returns all active MonitorViews
        /// </summary>
        /// <returns></returns>
        public IList<MonitorView> GetAllActive()
        {
            return _monitorViewsContext.SelectAll(false).ToList();
        }

        /// <summary>
        /// Returns an MonitorView object from the supplied key
        /// </summary>
        /// <param name="monitorViewId"></param>
        /// <returns></returns>
        [Obsolete("Use GetById")]
        public MonitorView GetByKey(int monitorViewId)
        {
            return this.GetById(monitorViewId);
        }

        /// <summary>
        /// Returns a MonitorView object from the supplied key
        /// </summary>
        /// <param name="monitorViewId"></param>
        /// <returns></returns>
        public MonitorView GetById(int monitorViewId)
        {
            // Cached for 15 seconds per id, so a change made outside this manager can stay unseen
            // for up to that long. The key starts with the prefix that InvalidateCache removes, so
            // keep that prefix if the key is renamed.
            return _cache.GetOrAdd($"{nameof(MonitorViewManager)}_GetById_{monitorViewId}", () =>
            {
                return _monitorViewsContext.SelectById(monitorViewId);
            }, DateTimeOffset.Now.AddSeconds(15));
        }

        public MonitorView GetByName(string name)
        {
            return _monitorViewsContext.SelectByName(name);
        }

        [Obsolete("Use GetByIdForAllowedUser")]
        public MonitorView GetByKey(int monitorViewId, int userId)
        {
            return this.GetByIdForAllowedUser(monitorViewId, userId);
        }

        public MonitorView GetByIdForAllowedUser(int monitorViewId, int userId)
        {
            // This read bypasses the 15-second cache, so the role and user check always runs
            // against current data.
            MonitorView monitorView = _monitorViewsContext.SelectById(monitorViewId);

            if (monitorView == null)
            {
                // A missing view raises ArgumentException instead of returning null, unlike
                // GetById.
                throw new ArgumentException($"The Monitor View with id: {monitorViewId}, does not exist");
            }

            // If is not any of the roles of this monitorView
            if (!monitorView.Roles.Any(r => r.Users.Any(u => u.UserId == userId)))
            {
                throw new ArgumentException("The current user is not allowed to use the Monitor View: '" + monitorView.Name + "'");
            }

            return monitorView;
        }

        /// <summary>
        ///  Returns all the monitor views light by roles specified ids
        /// </summary>
        /// <param name="roles"></param>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="statusCodes"></param>
        /// <param name="integrationIds"></param>
        /// <param name="orderBy"></param>
        /// <param name="tagIds"></param>
        public List<MonitorView> GetMonitorViewsLightByRoles(List<Role> roles, int numberOfItems = -1, int page = -1, string filter = "", List<int> statusCodes = null, List<int> integrationIds = null, string orderBy = null, List<int> tagIds = null)
        {
            List<MonitorView> monitorViews = new List<MonitorView>();

            // An empty role list returns an empty list without querying. A null list throws on
            // Count.
            if (roles.Count > 0)
            {
                // Ids are deduplicated first, so a role that appears twice is sent only once.
                monitorViews = _monitorViewsContext.SelectLightByRoles(roles.GetUniqueItemIds(), numberOfItems, page, filter, statusCodes, integrationIds, orderBy, tagIds).ToList();
            }

            return monitorViews;
        }

        /// <summary>
        /// Returns all MonitorViews of a resource by resource id
        /// </summary>
        /// <param name="resourceId"> resource id</param>
        /// <returns></returns>

        public List<MonitorView> GetMonitorViewsByResource(int resourceId)
        {
            return _monitorViewsContext.SelectByResource(resourceId).ToList();
        }

        /// <summary>
        /// Returns a dictionary with all monitorview ids of each resoucre id 
        /// </summary>
        /// <param name="resourceIds">a given resource ids</param>
        public Dictionary<int, List<int>> GetMonitorViewIdsByResources(List<int> resourceIds)
        {
            return _monitorViewsContext.SelectMonitorViewIdsByResources(resourceIds);
        }

        /// <summary>
        /// Saves the monitor view with the supplied object
        /// </summary>
        /// <param name="monitorView"></param>
        /// <param name="correlationId">a correlationId</param>
        /// <returns></returns>
        public MonitorView Save(MonitorView monitorView, Guid correlationId)
        {
            MonitorView returnObject;

            // MessageViewId decides between update and insert, so a view without it is always
            // inserted as new.
            if (monitorView.MessageViewId.HasValue)
            {
                returnObject = _monitorViewsContext.Update(monitorView, GetGuid(correlationId));
            }
            else
            {
                returnObject = _monitorViewsContext.Insert(monitorView, GetGuid(correlationId));
            }

            // The cache is cleared only after the write returns. If the write throws, the cached
            // entries stay.
            InvalidateCache();

            return returnObject;
        }

        public void InvalidateCache()
        {
            // Drops every entry whose key starts with "MonitorViewManager_", which covers all
            // GetById entries at once.
            _cache.Invalidate($"{nameof(MonitorViewManager)}_");
        }

        /// <summary>
        /// Deletes the monitor view with the supplied object
        /// </summary>
        /// <param name="monitorView"></param>
        /// <param name="correlationId">a correlationId</param>
        public void Delete(MonitorView monitorView, Guid correlationId)
        {
            _monitorViewsContext.Delete(monitorView, GetGuid(correlationId));
            InvalidateCache();
        }

        /// <summary>
        /// Restore
        /// </summary>
        /// <param name="monitorView"></param>
        /// <param name="correlationId">a correlationId</param>
        public void Restore(MonitorView monitorView, Guid correlationId)
        {
            _monitorViewsContext.Restore(monitorView, GetGuid(correlationId));
            InvalidateCache();
        }

        /// <summary>
        /// Counts all monitorViews in the provided roleIds
        /// </summary>
        /// <param name="roles"></param>
        /// <param name="filter"></param>
        /// <param name="statusCodes"></param>
        /// <param name="tagIds"></param>
        /// <param name="integrationIds"></param>
        /// <returns></returns>
        public int CountByRoles(List<Role> roles, string filter = null, List<int> statusCodes = null, List<int> integrationIds = null, List<int> tagIds = null)
        {
            // With no roles the count is 0 and no query runs, matching the empty result of
            // GetMonitorViewsLightByRoles.
            if (roles.Count == 0)
            {
                return 0;
            }

            return _monitorViewsContext.CountByRoles(roles.GetUniqueItemIds(), filter, statusCodes, integrationIds, tagIds);
        }

        /// <summary>
        /// Returns all the monitor views by recurrence
        /// </summary>
        public List<MonitorView> GetMonitorViewsByRecurrence()
        {
            return _monitorViewsContext.SelectByRecurrence();
        }

        /// <summary>
        /// Returns all statuses among all MonitorViews included deleted
        /// </summary>
        /// <returns></returns>
        public List<MonitorStatus> GetAllStatus()
        {
            return _monitorViewsContext.SelectStatusAll(true);
        }

        /// <summary>
        /// Returns all statuses among all not deleted MonitorViews
        /// </summary>
        /// <returns></returns>
        public List<MonitorStatus> GetAllActiveStatus()
        {
            return _monitorViewsContext.SelectStatusAll(false);
        }

        /// <summary>
        /// Returns all statuses among MonitorViews by roles
        /// </summary>
        /// <param name="roles">List of roles</param>
        /// <returns></returns>
        public List<MonitorStatus> GetAllStatusByRoles(List<Role> roles)
        {
            List<MonitorStatus> monitorStatuses = new List<MonitorStatus>();

            if (roles.Count > 0)
            {
                monitorStatuses = _monitorViewsContext.SelectStatusByRoles(roles.GetUniqueItemIds());
            }

            return monitorStatuses;
        }

        /// <summary>
        /// Excludes a resource from the specified monitor view
        /// </summary>
        public void ExcludeResource(int messageViewId, ResourceExcluded resourceExcluded)
        {
            // Unlike Save, Delete and Restore, this does not clear the cache, so GetById can
            // return the old view for up to 15 seconds.
            _monitorViewsContext.ExcludeResource(messageViewId, resourceExcluded);
        }

        public void DeleteResource(int messageViewId, int resourceId)
        {
            // This does not clear the cache either.
            _monitorViewsContext.DeleteResource(messageViewId, resourceId);
        }

        /// <summary>
        /// Returns all the monitor views light by alarm
        /// </summary>
        public List<MonitorView> GetMonitorViewsLightByAlarm(Alarm alarm)
        {
            return _monitorViewsContext.SelectLightByAlarm(alarm);
        }

        public List<MonitorView> GetMonitorViewsLightByResource(Resource resource)
        {
            return _monitorViewsContext.SelectLightByResource(resource);
        }

        /// <summary>
        ///  Update only the alarm plugin for a monitorview
        /// </summary>
        public void UpdateAlarmPlugin(MonitorView monitorView, Guid correlationId)
        {
            // This does not clear the cache, so a cached view can show the old alarm plugin for up
            // to 15 seconds.
            _monitorViewsContext.UpdateAlarmPlugin(monitorView, GetGuid(correlationId));
        }

        /// <summary>
        /// Checks if a name is already in database
        /// </summary>
        /// <param name="name"></param>
        /// <returns>true for OK and false for KO.</returns>
        public bool IsNameAvailable(string name)
        {
            // Checks if a name is already in database
            if (_monitorViewsContext.SelectByName(name) == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns all the status histories between times. It is possible to filter by role ids or a specific monitor view
        /// </summary>
        public List<MonitorViewStatusHistoryInTimeSpan> GetStatusHistoriesBetweenTimes(List<int> roleIds, DateTime? from = null, DateTime? to = null, int? monitorViewId = null)
        {
            return _monitorViewsContext.SelectStatusHistoryBetweenTimes(roleIds, from, to, monitorViewId);
        }

        /// <summary>
        /// Add the list of monitor views statuses to the history
        /// </summary>
        public void AddStatusHistory(List<KeyValuePair<int, MonitorStatusCode>> monitorViewsIdsStatuses)
        {
            _monitorViewsContext.AddStatusHistory(monitorViewsIdsStatuses);
        }

        /// <summary>
        /// Retrieves the latest status history, if roleIds are specified these statues are limited to those roles,
        /// if its null all latest statuses from all monitor views are returned
        /// </summary>
        public List<MonitorViewStatusHistory> GetAllLatestStatusHistories(List<int> roleIds)
        {
            return _monitorViewsContext.SelectAllLatestHistory(roleIds);
        }

        /// <summary>
        /// Cleans up the status history
        /// </summary>
        public void CleanupStatusHistory(Guid? correlationId = null)
        {
            // When correlationId is null, GetGuid supplies the value passed on.
            _monitorViewsContext.CleanupStatusHistory(GetGuid(correlationId));
        }

        #endregion
    }
}
