/*
 * Manages systems by forwarding to a Systems data object that the constructor passes to the
 * QueriesBaseManager base and reads back through dynamicContext. Reads are not cached; All methods
 * pass true to the data layer and Active methods pass false. Save picks insert or update by
 * SystemId, runs through the base class's policy and returns the stored result directly. The type
 * is written Model.Config.System throughout, because a bare System inside this namespace resolves
 * to the root System namespace.
 */
using VALRITO.Libraries.DAL;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Queries;
using VALRITO.Libraries.Model.Queries.Interfaces;
using Polly;
using VALRITO.Libraries.Core.Extensions;
using VALRITO.Libraries.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Core
{
    public class SystemManager : QueriesBaseManager<Model.Config.System>
    {
        private readonly Systems systemContext;

        public SystemManager(
            string databaseConnectionString,
            string currentUser) : base(databaseConnectionString, currentUser, new Systems(databaseConnectionString, currentUser))
        {
            // Needs dynamicContext to hold the Systems object given to the base constructor, or
            // the cast throws InvalidCastException.
            this.systemContext = (Systems)this.dynamicContext;
        }

        #region queries dynamic

        public List<Model.Config.System> Get(ItemSelect select, List<IQueryWhere> queryWhere, OrderedPagedResult limitResult)
        {
            return systemContext.Select(select, queryWhere, limitResult);
        }

        #endregion

        #region Datasource

        /// <summary>
        /// GetAll() with no arguments binds here and not to the all-defaults overload below,
        /// because C# prefers the candidate that needs no default arguments.
        /// </summary>
        public IList<Model.Config.System> GetAll()
        {
            return systemContext.SelectAll(true).ToList();
        }

        public IList<Model.Config.System> GetAll(
           int numberOfItems = -1,
           int page = -1,
           string s = "",
           string orderBy = "",
           List<CustomMetaDataFilter> customMetaDataFilters = null,
           bool matchNameOnly = false)
        {
            // s, orderBy, the metadata filters and matchNameOnly pass through unchanged after the
            // leading true.
            return systemContext.SelectAll(true, numberOfItems, page, s, orderBy, customMetaDataFilters, matchNameOnly).ToList();
        }

        /// <summary>
        /// As with GetAll, a call with no arguments resolves to this overload.
        /// </summary>
        public IList<Model.Config.System> GetAllActive()
        {
            return systemContext.SelectAll(false).ToList();
        }

        public IList<Model.Config.System> GetAllActive(
           int numberOfItems = -1,
           int page = -1,
           string filter = "",
           string orderBy = "",
           List<CustomMetaDataFilter> customMetaDataFilters = null,
           bool matchNameOnly = false)
        {
            return systemContext.SelectAll(false, numberOfItems, page, filter, orderBy, customMetaDataFilters, matchNameOnly).ToList();
        }

        public int CountAll(string s = "", List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false)
        {
            return systemContext.CountAll(true, s, customMetaDataFilters, matchNameOnly);
        }

        public int CountAllActive(string s = "", List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false)
        {
            return systemContext.CountAll(false, s, customMetaDataFilters, matchNameOnly);
        }

        public IList<Model.Config.System> GetAllByMessageViewId(int messageViewId)
        {
            return systemContext.SelectByMessageViewId(messageViewId, true).ToList();
        }

        public IList<Model.Config.System> GetAllActiveByMessageViewId(int messageViewId)
        {
            return systemContext.SelectByMessageViewId(messageViewId, false).ToList();
        }

        public Model.Config.System GetById(int systemId)
        {
            return systemContext.SelectById(systemId);
        }

        public Model.Config.System GetByName(string name)
        {
            return systemContext.SelectByName(name);
        }

        #endregion

        #region crud

        /// <summary>
        /// No cache is kept, so nothing is refreshed after the write. The compression extension
        /// runs inside the lambda on each execution the policy makes.
        /// </summary>
        public Model.Config.System Save(Model.Config.System system, Guid correlationId)
        {
            if (system.SystemId != null)
            {
                return policy.Execute(() => systemContext.Update(system.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
            }
            else
            {
                return policy.Execute(() => systemContext.Insert(system.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
            }
        }

        public Model.Config.System GetSystemByServiceId(int serviceId)
        {
            return systemContext.SelectByServiceId(serviceId);
        }

        /// <summary>
        /// Passes true, as the non-Active lookups in this class do, and returns the data layer's
        /// sequence without ToList.
        /// </summary>
        public IEnumerable<Model.Config.System> GetSystemByIntegrationId(int integrationId)
        {
            return systemContext.SelectByIntegrationId(integrationId, true);
        }

        /// <summary>
        /// Delete and Restore go straight to the data layer, with no policy wrapper and no cache
        /// step.
        /// </summary>
        public void Delete(Model.Config.System system, Guid correlationId)
        {
            systemContext.Delete(system, GetGuid(correlationId));
        }

        public void Restore(Model.Config.System system, Guid correlationId)
        {
            systemContext.Restore(system, GetGuid(correlationId));
        }

        /// <summary>
        /// True only when SelectByName returns null.
        /// </summary>
        public bool IsNameAvailable(string systemName)
        {
            var existingSystem = systemContext.SelectByName(systemName);
            if (existingSystem == null)
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
