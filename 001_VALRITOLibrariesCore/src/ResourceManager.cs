/*
 * Wraps the Resources data context so callers can read, count, save, delete and restore resource
 * records through one object. The constructor builds the context from the connection string and
 * user held by BaseManager, and each method then forwards to that context with little or no
 * change. Paired methods differ only in the includeDeleted flag: the plain forms pass true and the
 * Active forms pass false. Lookups of one record by id or name also decompress custom metadata
 * before returning, while list queries return records as the context gives them. Writes route the
 * caller's correlation id through GetGuid before handing it down.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using Resource = VALRITO.Libraries.Model.Config.Resource;

namespace VALRITO.Libraries.Core
{
    public class ResourceManager : BaseManager
    {
        /// <summary>
        /// The one data context used by every method; it is created once in the constructor and
        /// never replaced.
        /// </summary>
        private readonly Resources _resourceContext;

        public ResourceManager(string databaseConnectionString, string currentUser)
            : base(databaseConnectionString, currentUser)
        {
            // Built from the base class fields rather than the raw parameters, so the context gets
            // whatever values BaseManager stored from them.
            _resourceContext = new Resources(this._connectionString, this._currentUser);
        }

        /// <summary>
        /// Passing true includes deleted rows; GetAllActive below passes false to leave them out.
        /// </summary>
        public List<Resource> GetAll()
        {
            return _resourceContext.SelectAll(true);
        }

        public List<Resource> GetAllActive()
        {
            return _resourceContext.SelectAll(false);
        }

        /// <summary>
        /// Paged, filtered listing that includes deleted resources. Every filter argument is
        /// forwarded by name to SelectAll, so null lists and empty strings reach the data layer as
        /// given.
        /// </summary>
        public List<Resource> GetAll(int numberOfItems, int page, string filter = "", List<MonitorStatusCode> statusCodes = null, List<int> monitorAgentIds = null,
            List<int> categoryIds = null, List<int> applicationIds = null, List<AutoHealingState> autoHealingStates = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> resourceIds = null, List<int> excludedResourceIds = null,
            string orderBy = "", bool andOperator = true)
        {
            return _resourceContext.SelectAll(
                includeDeleted: true,
                numberOfItems: numberOfItems,
                page: page,
                filter: filter,
                statusCodes: statusCodes,
                monitorAgentIds: monitorAgentIds,
                categoryIds: categoryIds,
                applicationIds: applicationIds,
                autoHealingStates: autoHealingStates,
                customMetaDataFilters: customMetaDataFilters,
                resourceIds: resourceIds,
                excludedResourceIds: excludedResourceIds,
                orderBy: orderBy,
                andOperator: andOperator);
        }

        public List<Resource> GetAllActive(int numberOfItems, int page, string filter = "", List<MonitorStatusCode> statusCodes = null, List<int> monitorAgentIds = null,
            List<int> categoryIds = null, List<int> applicationIds = null, List<AutoHealingState> autoHealingStates = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> resourceIds = null, List<int> excludedResourceIds = null,
            string orderBy = "", bool andOperator = true)
        {
            return _resourceContext.SelectAll(
                includeDeleted: false,
                numberOfItems: numberOfItems,
                page: page,
                filter: filter,
                statusCodes: statusCodes,
                monitorAgentIds: monitorAgentIds,
                categoryIds: categoryIds,
                applicationIds: applicationIds,
                autoHealingStates: autoHealingStates,
                customMetaDataFilters: customMetaDataFilters,
                resourceIds: resourceIds,
                excludedResourceIds: excludedResourceIds,
                orderBy: orderBy,
                andOperator: andOperator);
        }

        /// <summary>
        /// Takes the same filter arguments as the paged GetAll but no page, size or ordering, and
        /// also passes includeDeleted true.
        /// </summary>
        public int CountAll(string filter = "", List<MonitorStatusCode> statusCodes = null, List<int> monitorAgentIds = null,
            List<int> categoryIds = null, List<int> applicationIds = null, List<AutoHealingState> autoHealingStates = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> resourceIds = null, List<int> excludedResourceIds = null, bool andOperator = true)
        {
            return _resourceContext.CountAll(
              includeDeleted: true,
              filter: filter,
              statusCodes: statusCodes,
              monitorAgentIds: monitorAgentIds,
              categoryIds: categoryIds,
              applicationIds: applicationIds,
              autoHealingStates: autoHealingStates,
              customMetaDataFilters: customMetaDataFilters,
              resourceIds: resourceIds,
              excludedResourceIds: excludedResourceIds,
              andOperator: andOperator);
        }

        /// <summary>
        /// Counterpart of CountAll with includeDeleted false, taking the same filters as the paged
        /// GetAllActive.
        /// </summary>
        public int CountAllActive(string filter = "", List<MonitorStatusCode> statusCodes = null, List<int> monitorAgentIds = null,
            List<int> categoryIds = null, List<int> applicationIds = null, List<AutoHealingState> autoHealingStates = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> resourceIds = null, List<int> excludedResourceIds = null, bool andOperator = true)
        {
            return _resourceContext.CountAll(
                includeDeleted: false,
                filter: filter,
                statusCodes: statusCodes,
                monitorAgentIds: monitorAgentIds,
                categoryIds: categoryIds,
                applicationIds: applicationIds,
                autoHealingStates: autoHealingStates,
                customMetaDataFilters: customMetaDataFilters,
                resourceIds: resourceIds,
                excludedResourceIds: excludedResourceIds,
                andOperator: andOperator);
        }

        /// <summary>
        /// Here the optional text s is forwarded as the filter argument, and true includes the
        /// monitor agent's deleted resources.
        /// </summary>
        public List<Resource> GetByMonitorAgentId(int sourceId, int numberOfItems, int page, string s = "")
        {
            return _resourceContext.SelectByMonitorAgentId(sourceId, true, numberOfItems, page, s);
        }

        public int CountByMonitorAgentId(int sourceId, string s = "")
        {
            return _resourceContext.CountByMonitorAgentId(sourceId, true, s);
        }


        /// <summary>
        /// Unpaged form; GetAllByMonitorAgentId further down makes the identical call.
        /// </summary>
        public List<Resource> GetByMonitorAgentId(int sourceId)
        {
            return _resourceContext.SelectByMonitorAgentId(sourceId, true);
        }        

        /// <summary>
        /// Unpaged, and deleted resources are left out.
        /// </summary>
        public List<Resource> GetActiveByMonitorAgentId(int sourceId)
        {
            return _resourceContext.SelectByMonitorAgentId(sourceId, false);
        }

        public List<Resource> GetActiveByMonitorAgentId(int sourceId, int numberOfItems, int page, string filter = "")
        {
            return _resourceContext.SelectByMonitorAgentId(sourceId, false, numberOfItems, page, filter);
        }
        public int CountActiveByMonitorAgentId(int sourceId, string filter = "")
        {
            return _resourceContext.CountByMonitorAgentId(sourceId, false, filter);
        }

        /// <summary>
        /// Depreciated.
        /// </summary>
        [Obsolete("Use GetById")]
        public Resource GetByKey(int resourceId)
        {
            // Kept only as an alias. It goes through GetById, so its result also has its metadata
            // decompressed.
            return GetById(resourceId);
        }


        /// <summary>
        /// Fetches one resource and replaces its CustomMetaDatas with the result of
        /// CustomMetaDataManager.DecompressCustomMetaDatas before returning it. SelectById must
        /// return an object, because a null result throws NullReferenceException at the property
        /// access.
        /// </summary>
        public Resource GetById(int resourceId)
        {
            var resource = _resourceContext.SelectById(resourceId);
            resource.CustomMetaDatas = CustomMetaDataManager.DecompressCustomMetaDatas(resource.CustomMetaDatas);
            return resource;
        }

        /// <summary>
        /// Same steps as GetById, keyed by name, and it needs a non-null lookup result in the same
        /// way.
        /// </summary>
        public Resource GetByName(string name)
        {
            var resource = _resourceContext.SelectByName(name);
            resource.CustomMetaDatas = CustomMetaDataManager.DecompressCustomMetaDatas(resource.CustomMetaDatas);
            return resource;
        }

        /// <summary>
        /// Unlike GetById, the results come straight from the context without their custom metadata
        /// being decompressed.
        /// </summary>
        public List<Resource> GetByMessageViewId(int messageViewId)
        {
            return _resourceContext.SelectByMessageViewId(messageViewId);
        }

        /// <summary>
        /// The -1 defaults for numberOfItems, page and statusCode and the null orderBy are
        /// forwarded unchanged, and the context decides what they mean.
        /// </summary>
        public List<Resource> GetAllByMessageViewId(int messageViewId, int numberOfItems = -1, int page = -1, string filter = "",
            int? sourceId = null, int? categoryId = null, int? applicationId = null, string logText = "", int statusCode = -1,
            string orderBy = null, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            return _resourceContext.SelectAllByMessageViewId(messageViewId, numberOfItems, page,  filter, sourceId, categoryId, applicationId, logText, statusCode, orderBy, autoHealingStates, customMetaDataFilters);
        }

        public int CountAllByMessageViewId(int messageViewId, string filter = "",
            int? sourceId = null, int? categoryId = null, int? applicationId = null, string logText = "", int statusCode = -1,
            List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            return _resourceContext.CountAllByMessageViewId(messageViewId, filter, sourceId, categoryId, applicationId, logText, statusCode, autoHealingStates, customMetaDataFilters);
        }

        public List<ResourceExcluded> GetAllExcludedByMessageViewId(int messageViewId)
        {
            return _resourceContext.SelectExcludedByMessageViewId(messageViewId);
        }

        public List<Resource> GetAllByMonitorAgentId(int sourceId)
        {
            return _resourceContext.SelectByMonitorAgentId(sourceId, true);
        }

        public List<Resource> GetByArticleId(int articleId)
        {
            return _resourceContext.SelectAllByArticleId(articleId);

        }

        public List<Resource> GetAllWhereAutoHealingHasOccurred()
        {
            return _resourceContext.SelectAllWithAutoHealingOccurred();
        }

        /// <summary>
        /// Deletes by id. The correlation id goes through GetGuid before it reaches the context.
        /// </summary>
        public virtual void Delete(int resourceId, Guid correlationId)
        {
            _resourceContext.Delete(resourceId, GetGuid(correlationId));
        }

        public virtual void Delete(Resource resource, Guid correlationId)
        {
            // ResourceId.Value throws InvalidOperationException when the resource has no id.
            _resourceContext.Delete(resource.ResourceId.Value, GetGuid(correlationId));
        }

        /// <summary>
        /// Reads the record with GetById, so its custom metadata is decompressed, then clears
        /// IsDeleted and writes the record back through Save. If the loaded resource carries an id,
        /// Save takes its Update branch. The correlation id passes through GetGuid here and again
        /// inside Save.
        /// </summary>
        public virtual Resource Restore(int resourceId, Guid correlationId)
        {
            var resource = this.GetById(resourceId);
            resource.IsDeleted = false;

            return this.Save(resource, GetGuid(correlationId));
        }

        public virtual Resource Save(Resource resource, Guid correlationId)
        {
            // The id decides the path. A resource with ResourceId set, say 42, is updated; one
            // with ResourceId null is inserted. In both cases the object the context returns is
            // handed back.
            if (resource.ResourceId.HasValue)
            {
                return _resourceContext.Update(resource, GetGuid(correlationId));
            }
            else
            {
                return _resourceContext.Insert(resource, GetGuid(correlationId));
            }
        }

        /// <summary>
        /// Unlike Save, Insert and Update skip the id check, so the caller picks insert or update
        /// directly.
        /// </summary>
        public virtual Resource Insert(Resource resource, Guid correlationId)
        {
            return _resourceContext.Insert(resource, GetGuid(correlationId));
        }

        public virtual Resource Update(Resource resource, Guid correlationId)
        {
            return _resourceContext.Update(resource, GetGuid(correlationId));
        }

        /// <summary>
        /// Despite the method name, the argument is a message view id, and it is passed to the
        /// message-view status query.
        /// </summary>
        public List<ResourceStatus> GetAllStatusByMonitorViewId(int messageViewId)
        {
            return _resourceContext.SelectAllStatusByMessageViewId(messageViewId);
        }

        /// <summary>
        /// The bulk methods hand the whole list to the context in one call with a single
        /// correlation id.
        /// </summary>
        public void BulkUpdate(List<Resource> resources, Guid correlationId)
        {
            _resourceContext.BulkUpdate(resources, GetGuid(correlationId));
        }

        /// <summary>
        /// Returns whatever list the context builds from the given resources; this method does not
        /// write.
        /// </summary>
        public List<Resource> MonitorViewsCount(List<Resource> resources)
        {
            return _resourceContext.MonitorViewsCount(resources);
        }
        public void BulkDelete(List<Resource> resources, Guid correlationId)
        {
            _resourceContext.BulkDelete(resources, GetGuid(correlationId));
        }
        public void BulkInsert(List<Resource> resources, Guid correlationId)
        {
            _resourceContext.BulkInsert(resources, GetGuid(correlationId));
        }

        /// <summary>
        /// roleIds goes to the context first, with true for includeDeleted; the Active variant
        /// below passes false. The -1 defaults for size and page are forwarded unchanged.
        /// </summary>
        public List<Resource> GetAllResourcesByServiceId(List<int> roleIds, int serviceId, int numberOfItems = -1, int page = -1)
        {
            return _resourceContext.SelectByServiceId(roleIds, serviceId, numberOfItems, page, true);
        }

        public List<Resource> GetActiveResourcesByServiceId(List<int> roleIds, int serviceId, int numberOfItems = -1, int page = -1)
        {
            return _resourceContext.SelectByServiceId(roleIds, serviceId, numberOfItems, page, false);
        }

        /// <summary>
        /// Unlike the listing methods, this call passes no includeDeleted flag.
        /// </summary>
        public Dictionary<int, MonitorStatusCode> StatusByServiceIds(List<int> roleIds, List<int> serviceIds)
        {
            return _resourceContext.StatusByServiceIds(roleIds,serviceIds);

        }

        public List<Resource> GetAllResourcesByContractId(List<int> roleIds, int contractId, int numberOfItems = -1, int page = -1)
        {
            return _resourceContext.SelectByContractId(roleIds, contractId, numberOfItems, page, true);
        }

        public List<Resource> GetActiveResourcesByContractId(List<int> roleIds, int contractId, int numberOfItems = -1, int page = -1)
        {
            return _resourceContext.SelectByContractId(roleIds, contractId, numberOfItems, page, false);
        }

        public Dictionary<int, MonitorStatusCode> StatusByContractIds(List<int> roleIds, List<int> contractIds)
        {
            return _resourceContext.StatusByContractIds(roleIds, contractIds);
        }

        /// <summary>
        /// Unless the caller overrides it, results are ordered by the string StatusCode DESC. The
        /// -1 defaults for agent, category, application and paging are passed through unchanged.
        /// </summary>
        public List<Resource> GetAllByServiceIdsOrContractIds(List<int> roleIds, List<int> serviceIds, List<int> contractIds, int monitorAgentId  = -1,int categoryId  = -1, int applicationId  = -1, int numberOfItems = -1,
            int page = -1, string filter = "", string orderBy = "StatusCode DESC")
        {
            return _resourceContext.SelectByServiceIdsOrContractIds(roleIds, serviceIds, contractIds, monitorAgentId, categoryId, applicationId, numberOfItems, page, filter, orderBy);
        }

        /// <summary>
        /// By default deleted resources are not requested; pass includeDeleted true to include
        /// them.
        /// </summary>
        public List<Resource> GetChangedBetweenTimes(DateTime from, DateTime to, bool includeDeleted = false)
        {
            return _resourceContext.SelectChangedBetweenTimes(from, to, includeDeleted);
        }

        /// <summary>
        /// No metadata decompression here, unlike GetById.
        /// </summary>
        public List<Resource> GetByIds(List<int> resourceIds)
        {
            return _resourceContext.SelectByIds(resourceIds);
        }
    }
}
