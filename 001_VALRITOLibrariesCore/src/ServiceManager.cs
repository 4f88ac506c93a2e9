/*
 * Manages services with a two-key cache: each loaded or saved service is stored under an id key
 * and a name key, so a lookup by either can hit. Data access goes to a Services object that the
 * constructor hands to the QueriesBaseManager base and reads back through dynamicContext. List and
 * count methods pass straight to the data layer with no caching, passing true in the All variants
 * and false in the Active ones. Save and Restore refresh both keys with the stored service, Delete
 * removes both, and Save runs its write through the base class's policy.
 */
using VALRITO.Libraries.DAL;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Queries;
using VALRITO.Libraries.Model.Queries.Interfaces;
using LazyCache;
using Polly;
using VALRITO.Libraries.Core.Extensions;
using VALRITO.Libraries.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Core
{
    public class ServiceManager : QueriesBaseManager<Service>
    {
        /// <summary>
        /// Format strings for the two cache keys. For example, service 7 named Orders is cached as
        /// Service_7 and as Service_Name_Orders.
        /// </summary>
        private const string cacheKeyId = "Service_{0}";
        private const string cacheKeyName = "Service_Name_{0}";

        private readonly Services servicesContext;

        public ServiceManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser, new Services(databaseConnectionString, currentUser))
        {
            // The cast needs dynamicContext to hold the Services instance given to the base
            // constructor. Any other type there throws InvalidCastException.
            this.servicesContext = (Services)this.dynamicContext;
        }

        #region queries dynamic

        /// <summary>
        /// Dynamic query path: the select, filters and paging go to the data layer unchanged and
        /// bypass the cache.
        /// </summary>
        public List<Service> Get(ItemSelect select, List<IQueryWhere> queryWhere, OrderedPagedResult limitResult)
        {
            return servicesContext.Select(select, queryWhere, limitResult);
        }

        #endregion


        #region Datasource

        /// <summary>
        /// A call with no arguments binds here rather than to the overload below, because C#
        /// prefers the candidate that needs no default arguments.
        /// </summary>
        public IList<Service> GetAllActive()
        {
            return servicesContext.SelectAll(false).ToList();
        }


        public IList<Service> GetAllActive(
           int numberOfItems = -1,
           int page = -1,
           string filter = "",
           string orderBy = "",
           Direction? direction = default(Direction?),
           int? systemId = default(int?),
           List<CustomMetaDataFilter> customMetaDataFilters = null,
           bool matchNameOnly = false)
        {
            return servicesContext.SelectAll(false, numberOfItems, page, filter, orderBy, direction, systemId, customMetaDataFilters, matchNameOnly).ToList();
        }

        public IList<Service> GetAll(
           int numberOfItems = -1,
           int page = -1,
           string filter = "",
           string orderBy = "",
           Direction? direction = default(Direction?),
           int? systemId = default(int?),
           List<CustomMetaDataFilter> customMetaDataFilters = null,
           bool matchNameOnly = false)
        {
            // Takes the same arguments as GetAllActive; only the leading true differs. With no
            // parameterless GetAll in this class, GetAll() binds here with every default.
            return servicesContext.SelectAll(true, numberOfItems, page, filter, orderBy, direction, systemId, customMetaDataFilters, matchNameOnly).ToList();
        }

        public int CountAllActive(string filter = "",
            Direction? direction = default(Direction?),
            int? systemId = default(int?),
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            bool matchNameOnly = false)
        {
            return servicesContext.CountAll(false, filter, direction, systemId, customMetaDataFilters, matchNameOnly);
        }

        public int CountAll(
            string filter = "",
            Direction? direction = default(Direction?),
            int? systemId = default(int?),
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            bool matchNameOnly = false)
        {
            return servicesContext.CountAll(true, filter, direction, systemId, customMetaDataFilters, matchNameOnly);
        }

        public IList<Service> GetAllByMessageViewId(int messageViewId)
        {
            return servicesContext.SelectByMessageViewId(messageViewId, true).ToList();
        }

        public IList<Service> GetAllActiveByMessageViewId(int messageViewId)
        {
            return servicesContext.SelectByMessageViewId(messageViewId, false).ToList();
        }

        public IList<Service> GetAllByIntegrationId(int integrationId)
        {
            return servicesContext.SelectByIntegrationId(integrationId, true).ToList();
        }

        public IList<Service> GetAllActiveByIntegrationId(int integrationId)
        {
            return servicesContext.SelectByIntegrationId(integrationId, false).ToList();
        }

        public List<Service> GetAllLightByMessageTypeId(int messageTypeId)
        {
            return servicesContext.SelectLightByMessageTypeId(messageTypeId, true);
        }

        public List<Service> GetAllLightActiveByMessageTypeId(int messageTypeId)
        {
            return servicesContext.SelectLightByMessageTypeId(messageTypeId, false);
        }

        public List<Service> GetAllLightByEndPointId(int endPointId)
        {
            return servicesContext.SelectLightByEndPointId(endPointId, true);
        }

        public List<Service> GetAllLightActiveByEndPointId(int endPointId)
        {
            return servicesContext.SelectLightByEndPointId(endPointId, false);
        }

        public List<Service> GetAllServiceRelations(Service service, bool? withinSystem)
        {
            return servicesContext.SelectServiceRelations(service, withinSystem, true);
        }

        public List<Service> GetAllActiveServiceRelations(Service service, bool? withinSystem)
        {
            return servicesContext.SelectServiceRelations(service, withinSystem, false);
        }

        public List<Service> GetAllByResourceId(int resourceId, bool includeDeleted = false)
        {
            return servicesContext.SelectByResourceId(resourceId, includeDeleted);
        }

        /// <summary>
        /// includeDeleted defaults to false here, whereas the All/Active pairs above fix the flag
        /// by method name.
        /// </summary>
        public List<Service> GetLightByServiceIds(List<int> serviceIds, bool includeDeleted = false)
        {
            return servicesContext.SelectLightByServiceIds(serviceIds, includeDeleted);
        }

        #endregion

        #region crud

        /// <summary>
        /// Chooses update or insert by whether ServiceId is set, then caches the returned service
        /// under both keys with a 15-minute expiry.
        /// </summary>
        public Service Save(Service service, Guid correlationId)
        {
            Service serviceToReturn;

            if (service.ServiceId != null)
            {
                // The compression extension is called inside the lambda, so it runs again on each
                // execution the policy makes.
                serviceToReturn = policy.Execute(() => servicesContext.Update(service.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
            }
            else
            {
                serviceToReturn = policy.Execute(() => servicesContext.Insert(service.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
            }

            // Keys are built from the returned object, so an inserted service is cached under its
            // newly assigned id.
            UpdateCache(serviceToReturn, cacheKeyId, $"{serviceToReturn.ServiceId}");
            UpdateCache(serviceToReturn, cacheKeyName, serviceToReturn.Name);

            return serviceToReturn;
        }

        #endregion

        #region cache

        #region get

        /// <summary>
        /// Cache-first read by id, with a 5-minute expiry set at the miss that loaded it; a hit
        /// also refreshes the name key. When the service is null, ?. and ?? avoid a dereference and
        /// UpdateCache does nothing.
        /// </summary>
        public Service GetById(int serviceId)
        {
            var service = _cache.GetOrAdd(string.Format(cacheKeyId, serviceId), () => servicesContext.SelectById(serviceId), DateTime.Now.AddMinutes(5));

            UpdateCache(service, cacheKeyName, service?.Name ?? "");

            return service;
        }

        /// <summary>
        /// Mirror of GetById: the name key is read first, then the id key is refreshed. For
        /// example, GetByName("Orders") returning id 7 writes Service_7.
        /// </summary>
        public Service GetByName(string name)
        {
            var service = _cache.GetOrAdd(
                string.Format(cacheKeyName, name),
               () => servicesContext.SelectByName(name),
                DateTime.Now.AddMinutes(5));

            UpdateCache(service, cacheKeyId, $"{service?.ServiceId}");

            return service;
        }

        #endregion

        /// <summary>
        /// Deletes in the data layer first, then removes both keys built from the passed object.
        /// Its ServiceId and Name must therefore match the cached keys for those entries to go.
        /// </summary>
        public void Delete(Service service, Guid correlationId)
        {
            servicesContext.Delete(service, GetGuid(correlationId));
            _cache.Remove(string.Format(cacheKeyId, service.ServiceId));
            _cache.Remove(string.Format(cacheKeyName, service.Name));
        }

        /// <summary>
        /// After restoring, this rereads by id so the cache gets the stored state and not the
        /// caller's object. With a null ServiceId, nothing is reread or cached.
        /// </summary>
        public void Restore(Service service, Guid correlationId)
        {
            servicesContext.Restore(service, GetGuid(correlationId));

            if (service.ServiceId != null)
            {
                var restoredService = servicesContext.SelectById((int)service.ServiceId);

                UpdateCache(restoredService, cacheKeyId, $"{restoredService.ServiceId}");
                UpdateCache(restoredService, cacheKeyName, restoredService.Name);
            }
        }

        /// <summary>
        /// True only when SelectByName returns null; this check goes to the data layer and skips
        /// the name cache.
        /// </summary>
        public bool IsNameAvailable(string serviceName)
        {
            var existingService = servicesContext.SelectByName(serviceName);
            if (existingService == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces the entry under the formatted key: any existing item is removed, then the
        /// service is added with a 15-minute expiry from now. A null service leaves the cache
        /// untouched.
        /// </summary>
        private void UpdateCache(Service service, string cacheKey, string id)
        {
            if (service != null)
            {
                _cache.Remove(string.Format(cacheKey, id));

                _cache.Add(string.Format(cacheKey, id), service, DateTime.Now.AddMinutes(15));
            }
        }

        #endregion
    }
}
