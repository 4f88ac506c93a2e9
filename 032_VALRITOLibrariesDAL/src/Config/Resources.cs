/*
 * Reads and writes monitored resources in SQL Server through stored procedures called with Dapper,
 * returning them with their monitor agent, category, application, auto healings and custom
 * metadata attached. Each public method fills a DynamicParameters set with scalar values and
 * table-valued id lists, then hands it to one of three result paths. The paths are the inherited
 * QueryMultiSelect with read-method lists built lazily and cached on this instance, the local
 * multi-mapping helpers that fold joined rows into one object per resource, or plain Count and
 * Execute calls. Write methods also send the current user and a correlation id. Update runs its
 * work on auto healings, custom metadata and article links inside one TransactionScope and then
 * reloads the resource.
 */
using Audit.Core;
using Dapper;
using VALRITO.Libraries.Common;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Comparers;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    /// <inheritdoc />
    public class Resources : DataAccess
    {
        /// <summary>
        /// Plain holder pairing an integer Id with a text value; it carries no behaviour of its
        /// own.
        /// </summary>
        internal class TempObj
        {
            public int Id { get; set; }
            public string What { get; set; }
        }
        /// <summary>
        /// Read methods for list queries, built once by GetDataToFetch and reused on later calls;
        /// this is the cached list without the custom-metadata reader.
        /// </summary>
        private List<QueryMultiSelectData<VALRITO.Libraries.Model.Config.Resource>> _dataToFetch;
        /// <summary>
        /// Same read methods as _dataToFetch plus a trailing custom-metadata reader; it is filled
        /// in the same step as _dataToFetch, so the two are either both null or both set.
        /// </summary>
        private List<QueryMultiSelectData<VALRITO.Libraries.Model.Config.Resource>> _dataToFetch_withCustomMetaData;
        /// <summary>
        /// Read methods for single-resource queries, built once by GetDataToFetch_Single; it is
        /// separate from the list caches because joined objects are read with the single-object
        /// variants.
        /// </summary>
        private List<QueryMultiSelectData<VALRITO.Libraries.Model.Config.Resource>> _dataToFetch_Single;

        /// <summary>
        /// Shared across all instances; BulkUpdate writes its row count through this logger.
        /// </summary>
        internal static readonly log4net.ILog log = log4net.LogManager.GetLogger("Resources");

        /// <inheritdoc />
        public Resources(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        /// <summary>
        ///     Select all Resource
        /// </summary>
        /// <param name="includeDeleted"></param>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="statusCodes"></param>
        /// <returns></returns>
        public List<VALRITO.Libraries.Model.Config.Resource> SelectAll(bool includeDeleted = false,
            int numberOfItems = -1, int page = -1, string filter = "", List<MonitorStatusCode> statusCodes = null,
            List<int> monitorAgentIds = null, List<int> categoryIds = null, List<int> applicationIds = null,
            List<AutoHealingState> autoHealingStates = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> resourceIds = null, List<int> excludedResourceIds = null, string orderBy = "", bool andOperator = true)
        {
            // GetDefaultParameters supplies the includeDeleted, paging, filter and ordering
            // values, so only the extra filters below are added here.
            var p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

            // Null enum lists become empty lists because the Select casts below would throw on a
            // null source; the plain int lists are passed to AddIdTable unchanged.
            if (statusCodes == null)
            {
                statusCodes = new List<MonitorStatusCode>();
            }

            if (autoHealingStates == null)
            {
                autoHealingStates = new List<AutoHealingState>();
            }

            // Enum values are sent as their integer codes in an id table; for example a status
            // list of two codes becomes a two-row table named statusCodes.
            p.AddIdTable(statusCodes.Select(sc => (int)sc).ToList(), "statusCodes");
            p.AddIdTable(monitorAgentIds, "monitorAgentIds");
            p.AddIdTable(categoryIds, "categoryIds");
            p.AddIdTable(applicationIds, "applicationIds");
            p.AddIdTable(autoHealingStates.Select(sc => (int)sc).ToList(), "autoHealingStates");
            p.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");
            p.AddIdTable(resourceIds, "resourceIds");
            p.AddIdTable(excludedResourceIds, "excludedResourceIds");
            // Passed straight to the procedure, which decides from it how the individual filters
            // are combined.
            p.Add("@andOperator", andOperator);

            // The key selector reads ResourceId.Value, so each row the procedure returns must
            // carry a non-null resource id or the selector throws. This call asks for the list
            // that includes custom metadata.
            return QueryMultiSelect(p, "cnfg_Resources_SelectAll",
                GetDataToFetch(includeCustomMetaData: true), r => r.ResourceId.Value);
        }

        /// <summary>
        ///     Count all Resource matching the specified filters
        /// </summary>
        /// <param name="includeDeleted"></param>
        /// <param name="filter"></param>
        /// <param name="statusCodes"></param>
        /// <returns></returns>
        public int CountAll(bool includeDeleted, string filter = "", List<MonitorStatusCode> statusCodes = null,
            List<int> monitorAgentIds = null, List<int> categoryIds = null, List<int> applicationIds = null,
            List<AutoHealingState> autoHealingStates = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> resourceIds = null, List<int> excludedResourceIds = null, bool andOperator = true)
        {
            // Builds its parameters by hand rather than through GetDefaultParameters, so no paging
            // or ordering values reach the count procedure.
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            // A blank or whitespace-only filter is left out entirely instead of being sent as an
            // empty string.
            if (!String.IsNullOrWhiteSpace(filter))
            {
                p.Add("@filter", filter);
            }

            // The same null-to-empty handling as SelectAll, so both methods send identical id
            // tables for the same arguments.
            if (statusCodes == null)
            {
                statusCodes = new List<MonitorStatusCode>();
            }

            if (autoHealingStates == null)
            {
                autoHealingStates = new List<AutoHealingState>();
            }

            p.AddIdTable(statusCodes.Select(sc => (int)sc).ToList(), "statusCodes");
            p.AddIdTable(monitorAgentIds, "monitorAgentIds");
            p.AddIdTable(categoryIds, "categoryIds");
            p.AddIdTable(applicationIds, "applicationIds");
            p.AddIdTable(autoHealingStates.Select(sc => (int)sc).ToList(), "autoHealingStates");
            p.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");
            p.AddIdTable(resourceIds, "resourceIds");
            p.AddIdTable(excludedResourceIds, "excludedResourceIds");
            p.Add("@andOperator", andOperator);

            // Takes the same filter set as SelectAll apart from paging and ordering, so a caller
            // can use the two together to page through results against a total.
            return Count(p, "cnfg_Resources_CountAll");
        }

        /// <summary>
        ///     Select all Resource for the specified monitor agent
        /// </summary>
        /// <param name="monitorAgentId"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public List<VALRITO.Libraries.Model.Config.Resource> SelectByMonitorAgentId(int monitorAgentId,
            bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "")
        {
            // Paging values go through unchanged; the -1 defaults are what the procedure receives
            // when the caller does not page.
            var p = new DynamicParameters();
            p.Add("@monitorAgentId", monitorAgentId);
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            // The filter is sent as @s, and because only null or empty is tested, a
            // whitespace-only filter is still passed on.
            if (!String.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            // Uses the cached read methods without custom metadata, so resources from this call
            // come back without it.
            return QueryMultiSelect(p, "cnfg_Resources_SelectByMonitorAgentId",
                GetDataToFetch(includeCustomMetaData: false), r => r.ResourceId.Value);
        }

        /// <summary>
        ///     Count all Resource for the specified monitor agent
        /// </summary>
        /// <param name="monitorAgentId"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public int CountByMonitorAgentId(int monitorAgentId, bool includeDeleted, string filter = "")
        {
            // Mirrors SelectByMonitorAgentId without paging, including the @s filter name and the
            // null-or-empty test.
            var p = new DynamicParameters();
            p.Add("@monitorAgentId", monitorAgentId);
            p.Add("@includeDeleted", includeDeleted);

            if (!String.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            return Count(p, "cnfg_Resources_CountByMonitorAgentId");
        }

        /// <summary>
        /// Select all Excluded Resources for a Message View
        /// </summary>
        /// <param name="monitorViewId"></param>
        /// <returns></returns>
        public List<ResourceExcluded> SelectExcludedByMessageViewId(int monitorViewId)
        {
            // The argument is bound to @messageViewId even though the parameter is named
            // monitorViewId.
            var p = new DynamicParameters();
            p.Add("@messageViewId", monitorViewId);

            // Query_Excluded builds one ResourceExcluded per resource id from the multi-mapped
            // rows.
            return Query_Excluded(p, "cnfg_ResourcesExcludedFromMessageView_SelectByMessageViewId");
        }

        /// <summary>
        ///     Select Resource by its primary key
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        public VALRITO.Libraries.Model.Config.Resource SelectById(int resourceId)
        {
            // No includeDeleted value is sent, so whatever the procedure does by default applies.
            var p = new DynamicParameters();

            p.Add("@resourceId", resourceId);

            // FirstOrDefault returns null when no row matches the id, so callers must handle a
            // null result.
            return QueryMultiSelect(p, "cnfg_Resources_SelectByKey", GetDataToFetch_Single(),
                r => r.ResourceId.Value).FirstOrDefault();
        }

        /// <summary>
        ///     Select Resource by its name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual Resource SelectByName(string name)
        {
            // Uses the same single-resource read methods as SelectById, so both return the same
            // shape of object.
            var p = new DynamicParameters();

            p.Add("@name", name);

            // Returns null when the name matches nothing; if several resources match, only the
            // first one the procedure returns is kept.
            return QueryMultiSelect(p, "cnfg_Resources_SelectByName", GetDataToFetch_Single(),
                r => r.ResourceId.Value).FirstOrDefault();
        }

        /// <summary>
        /// Select all Resources by a Message View
        /// </summary>
        /// <param name="messageViewId"></param>
        /// <returns></returns>
        public List<VALRITO.Libraries.Model.Config.Resource> SelectByMessageViewId(int messageViewId)
        {
            // Uses the local Query helper, so only monitor agent, category and application are
            // attached, without auto healings or custom metadata.
            var p = new DynamicParameters();
            p.Add("@messageViewId", messageViewId);

            return Query(p, "cnfg_Resources_SelectByMessageViewId").ToList();
        }

        /// <summary>
        ///     Select all Resource linked to the specified article
        /// </summary>
        /// <param name="articleId"></param>
        /// <returns></returns>
        public List<VALRITO.Libraries.Model.Config.Resource> SelectAllByArticleId(int articleId)
        {
            // The article id is the only input; no paging or deleted flag is sent.
            var p = new DynamicParameters();

            p.Add("@articleId", articleId);

            // Query already returns a List, so no ToList is needed here.
            return Query(p, "cnfg_Resources_SelectByArticleId");
        }


        /// <summary>
        /// Select all Resources by a Message View
        /// </summary>
        /// <param name="messageViewId"></param>
        /// <returns></returns>
        public List<VALRITO.Libraries.Model.Config.Resource> SelectAllByMessageViewId(int messageViewId, int numberOfItems = -1, int page = -1, string filter = "", int? monitorAgentId = null, int? categoryId = null, int? applicationId = null, string logText = "", int? statusCode = null, string orderBy = null, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            // Every scalar filter is sent even when it is null or empty, so the procedure itself
            // must treat null ids and empty strings as no filter.
            var p = new DynamicParameters();
            p.Add("@messageViewid", messageViewId);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            p.Add("@filter", filter);
            p.Add("@monitorAgentId", monitorAgentId);
            p.Add("@categoryId", categoryId);
            p.Add("@applicationId", applicationId);
            p.Add("@logTextFilter", logText);
            p.Add("@statusCode", statusCode);
            // Custom metadata filters are passed as given, including null.
            p.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");

            // Unlike SelectAll, a null auto-healing list is not replaced, so the autoHealingStates
            // table parameter is simply omitted.
            if (autoHealingStates != null)
            {
                p.AddIdTable(autoHealingStates.Select(i => (int)i).ToList(), "autoHealingStates");
            }

            // Ordering is only sent when non-blank, which leaves the procedure's own default order
            // in place otherwise.
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }


            // Asks for the read-method list with custom metadata, matching SelectAll.
            return QueryMultiSelect(p, "cnfg_Resources_SelectAllByMessageViewId",
                GetDataToFetch(includeCustomMetaData: true), r => r.ResourceId.Value);
        }

        /// <summary>
        /// Select all Resources where auto healing has occurred
        /// </summary>
        /// <returns></returns>
        public List<VALRITO.Libraries.Model.Config.Resource> SelectAllWithAutoHealingOccurred()
        {
            // No parameters are set; the empty DynamicParameters object exists only because
            // QueryWithAutoHealing requires one.
            var p = new DynamicParameters();

            // QueryWithAutoHealing collects every auto healing row under its resource, giving each
            // resource a fresh list.
            return QueryWithAutoHealing(p, "cnfg_ResourcesWithAutoHealingOccurred_SelectAll");
        }


        /// <summary>
        /// Count all Resources by a Message View
        /// </summary>
        /// <param name="messageViewId"></param>
        /// <param name="filter"></param>
        /// <param name="monitorAgentId"></param>
        /// <param name="categoryId"></param>
        /// <param name="applicationId"></param>
        /// <param name="logText"></param>
        /// <returns></returns>
        public int CountAllByMessageViewId(int messageViewId, string filter = "", int? monitorAgentId = null, int? categoryId = null, int? applicationId = null, string logText = "", int statusCode = -1, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            // statusCode is a non-nullable int defaulting to -1 here, while the matching select
            // takes a nullable value; the procedure receives -1 when no status is chosen.
            var p = new DynamicParameters();

            p.Add("@messageViewId", messageViewId);
            p.Add("@filter", filter);
            p.Add("@monitorAgentId", monitorAgentId);
            p.Add("@categoryId", categoryId);
            p.Add("@applicationId", applicationId);
            p.Add("@logTextFilter", logText);
            p.Add("@statusCode", statusCode);
            p.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");

            // A null auto-healing list leaves out the table parameter, as in
            // SelectAllByMessageViewId, so the count and the list see the same filters.
            if (autoHealingStates != null)
            {
                p.AddIdTable(autoHealingStates.Select(i => (int)i).ToList(), "autoHealingStates");
            }

            return Count(p, "cnfg_Resources_CountAllByMessageViewId");
        }

        /// <summary>
        /// Select Resource by MonitorAgentId and Name
        /// </summary>
        /// <param name="monitorAgentId"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public Resource SelectByMonitorAgentIdAndName(int monitorAgentId, string name)
        {
            // Only the agent id and name are sent, so the match is whatever the procedure applies
            // to those two values.
            var p = new DynamicParameters();
            p.Add("@monitorAgentId", monitorAgentId);
            p.Add("@name", name);

            // First throws InvalidOperationException when no row matches, unlike SelectByName,
            // which returns null.
            return Query(p, "cnfg_Resources_SelectByMonitorAgentIdAndName").First();
        }

        /// <summary>
        /// Select all Resource for the specified service
        /// </summary>
        /// <param name="roleIds"></param>
        /// <param name="serviceId"></param>
        /// <returns></returns>
        public List<VALRITO.Libraries.Model.Config.Resource> SelectByServiceId(List<int> roleIds, int serviceId, int numberOfItems = -1, int page = -1, bool includeDeleted = false)
        {
            // The role ids are sent as an id table alongside the service id, so the procedure can
            // limit the resources by role.
            var p = new DynamicParameters();

            p.AddIdTable(roleIds, "roleIds");
            p.Add("@serviceId", serviceId);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            p.Add("@includeDeleted", includeDeleted);

            // GetDataToFetch(false) returns the cached list without the custom-metadata reader.
            return QueryMultiSelect(p, "cnfg_ResourcesInServices_SelectByServiceId",
                GetDataToFetch(false), r => r.ResourceId.Value);
        }


        /// <summary>
        /// Select the Resource status for the specified services
        /// </summary>
        /// <param name="roleIds"></param>
        /// <param name="serviceIds"></param>
        /// <returns></returns>
        public Dictionary<int, MonitorStatusCode> StatusByServiceIds(List<int> roleIds, List<int> serviceIds)
        {
            // The role list is sent under "roleIds" and the service list under "@serviceIds"; the
            // names are passed to AddIdTable exactly as written.
            var p = new DynamicParameters();

            p.AddIdTable(roleIds, "roleIds");
            p.AddIdTable(serviceIds, "@serviceIds");

            var result = new Dictionary<int, MonitorStatusCode>();

            // The connection is opened here instead of through a base helper because the result is
            // a dictionary rather than a list of resources.
            using (var cn = GetSqlConnection())
            {
                // Dapper splits each row at the StatusCode column: the value before it becomes the
                // service id and the value from it the status. The map stores that pair and
                // returns a throwaway 1. Dapper buffers results by default, so every row is mapped
                // before the connection is disposed. A repeated id overwrites the earlier entry;
                // for example, rows (3,2) then (3,4) leave 3 mapped to status 4.
                cn.Query<int, int, int>("cnfg_ResourcesInServices_StatusByServiceIds",
                    map: (serviceId, statusCode) => { result[serviceId] = (MonitorStatusCode)statusCode; return 1; }, p,
                    commandType: CommandType.StoredProcedure, splitOn: "StatusCode");
            }

            // Services with no row from the procedure have no key in the dictionary, so callers
            // must use TryGetValue or ContainsKey.
            return result;
        }




        /// <summary>
        /// Select all Resource for the specified Contract
        /// </summary>
        /// <param name="roleIds"></param>
        /// <param name="contractId"></param>
        /// <returns></returns>
        public List<VALRITO.Libraries.Model.Config.Resource> SelectByContractId(List<int> roleIds, int contractId, int numberOfItems = -1, int page = -1, bool includeDeleted = false)
        {
            // Same shape as SelectByServiceId, with a contract id in place of the service id.
            var p = new DynamicParameters();

            p.AddIdTable(roleIds, "roleIds");
            p.Add("@contractId", contractId);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            p.Add("@includeDeleted", includeDeleted);

            return QueryMultiSelect(p, "cnfg_ResourcesInContracts_SelectByContractId",
                GetDataToFetch(false), r => r.ResourceId.Value);
        }


        /// <summary>
        /// Select all Resource Status for the specified Contracts
        /// </summary>
        /// <param name="roleIds"></param>
        /// <param name="contractIds"></param>
        /// <returns></returns>
        public Dictionary<int, MonitorStatusCode> StatusByContractIds(List<int> roleIds, List<int> contractIds)
        {
            // Works like StatusByServiceIds, keyed by contract id instead of service id.
            var p = new DynamicParameters();

            p.AddIdTable(roleIds, "roleIds");
            p.AddIdTable(contractIds, "@contractIds");

            var result = new Dictionary<int, MonitorStatusCode>();

            using (var cn = GetSqlConnection())
            {
                // Each row is split at StatusCode into a contract id and a status; a later row for
                // the same contract replaces the earlier status.
                cn.Query<int, int, int>("cnfg_ResourcesInContracts_StatusByContractIds",
                    map: (contractId, statusCode) => { result[contractId] = (MonitorStatusCode)statusCode; return 1; }, p,
                    commandType: CommandType.StoredProcedure, splitOn: "StatusCode");
            }

            // Contracts the procedure returns no row for are absent from the dictionary.
            return result;
        }

        /// <summary>
        /// Select all Resource for the specified services or contracts
        /// </summary>
        /// <param name="roleIds"></param>
        /// <param name="serviceIds"></param>
        /// <param name="contractIds"></param>
        /// <returns></returns>
        public List<VALRITO.Libraries.Model.Config.Resource> SelectByServiceIdsOrContractIds(List<int> roleIds, List<int> serviceIds, List<int> contractIds, int monitorAgentId = -1, int categoryId = -1, int applicationId = -1, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "StatusCode DESC")
        {
            // Both id lists are sent together and the procedure resolves the "or" between them;
            // the -1 defaults are sent as-is when no agent, category or application is chosen.
            var p = new DynamicParameters();

            p.AddIdTable(roleIds, "roleIds");
            p.AddIdTable(serviceIds, "serviceIds");
            p.AddIdTable(contractIds, "contractIds");
            p.Add("@monitorAgentId", monitorAgentId);
            p.Add("@categoryId", categoryId);
            p.Add("@applicationId", applicationId);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            // Deleted resources are always excluded here; the method offers no way to include
            // them.
            p.Add("@includeDeleted", false);
            // A blank filter is left out rather than sent empty.
            if (!String.IsNullOrWhiteSpace(filter))
            {
                p.Add("@filter", filter);
            }

            // The default "StatusCode DESC" is sent unless the caller passes a blank string, in
            // which case no ordering parameter goes out.
            if (!String.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }

            return QueryMultiSelect(p, "cnfg_Resources_SelectByServiceIdsOrContractIds",
                GetDataToFetch(false), r => r.ResourceId.Value);
        }

        /// <summary>
        ///     Select all Resource that changed in the specified time (from -> to)
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public List<VALRITO.Libraries.Model.Config.Resource> SelectChangedBetweenTimes(DateTime from, DateTime to, bool includeDeleted = false)
        {
            // Both bounds go to the procedure unchanged; whether they are inclusive is up to the
            // procedure.
            var p = new DynamicParameters();
            p.Add("@fromDateTime", from);
            p.Add("@toDateTime", to);
            p.Add("@includeDeleted", includeDeleted);

            // Uses the list read methods without custom metadata.
            return QueryMultiSelect(p, "cnfg_Resources_SelectChangedBetweenTimes",
                GetDataToFetch(false),
                r => r.ResourceId.Value);
        }

        /// <summary>
        /// Select all Resource with the specified Ids
        /// </summary>
        /// <param name="resourceIds"></param>
        /// <returns></returns>
        public List<VALRITO.Libraries.Model.Config.Resource> SelectByIds(List<int> resourceIds)
        {
            // The ids travel as a single table parameter, so one call fetches any number of
            // resources.
            var p = new DynamicParameters();
            p.AddIdTable(resourceIds, "resourceIds");

            // Resources come back in the order the procedure returns them, which may differ from
            // the order of resourceIds.
            return QueryMultiSelect(p, "cnfg_Resources_SelectByIds",
                GetDataToFetch(false),
                r => r.ResourceId.Value);
        }

        /// <summary>
        /// Insert new Resource into database
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="correlationId"></param>
        /// <returns></returns>
        public VALRITO.Libraries.Model.Config.Resource Insert(VALRITO.Libraries.Model.Config.Resource resource, Guid correlationId)
        {
            // Only the fields sent here are stored on insert; auto healings and custom metadata on
            // the object are not written by this method.
            var p = new DynamicParameters();

            p.Add("@name", resource.Name);
            p.Add("@description", resource.Description);
            // MonitorAgent is read without a null check, so a resource without an agent fails here
            // with a NullReferenceException before any database call.
            p.Add("@monitorAgentId", resource.MonitorAgent.MonitorAgentId);
            // Application and category are optional: when null, their parameters are left out
            // rather than sent as null.
            if (resource.Application != null)
            {
                p.Add("@applicationId", resource.Application.ApplicationId);
            }
            if (resource.Category != null)
            {
                p.Add("@categoryId", resource.Category.CategoryId);
            }
            p.Add("@statusCode", resource.StatusCode);
            p.Add("@logText", resource.LogText);
            p.Add("@website", resource.WebSite);
            p.Add("@expectedOkStatusCode", resource.ExpectedOkStatusCode);
            p.Add("@expectedWarningStatusCode", resource.ExpectedWarningStatusCode);
            p.Add("@expectedErrorStatusCode", resource.ExpectedErrorStatusCode);
            p.Add("@expectedUnavailableStatusCode", resource.ExpectedUnavailableStatusCode);
            // currentUser comes from the constructor and is sent with the correlation id on every
            // write in this class.
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // The inserted row is read back through Query, so the returned object carries the
            // generated id and the joined agent, category and application. First throws if the
            // procedure returns no row.
            return Query(p, "cnfg_Resources_Insert").First();
        }

        /// <summary>
        /// Sends every resource in one table-valued parameter and a single procedure call; a null
        /// or empty list does nothing and makes no database call.
        /// </summary>
        public void BulkUpdate(List<VALRITO.Libraries.Model.Config.Resource> resources, Guid correlationId)
        {
            if (resources != null)
            {
                if (resources.Count() > 0)
                {
                    // The count is logged only when there is something to update, so an empty call
                    // leaves no log entry.
                    log.Info(
                        $"Gallerel Monitoring Service: Found {resources.Count()} rows of data to update");

                    var p = new DynamicParameters();
                    p.AddResourcesTable(resources);
                    p.Add("@domainUser", currentUser);
                    p.Add("@correlationId", correlationId);

                    Execute(p, "cnfg_Resources_BulkUpdate");
                }
            }
        }

        /// <summary>
        /// Fills MonitorViewsCount on the objects in the given list and returns that same list. A
        /// null or empty list is returned as-is without touching the database.
        /// </summary>
        public List<Resource> MonitorViewsCount(List<Resource> resources)
        {
            if (resources != null)
            {
                if (resources.Count() > 0)
                {
                    var p = new DynamicParameters();
                    // Only the resource ids are sent, through the ids table, rather than the full
                    // resource table used by the bulk writes.
                    p.AddResourcesIdsTable(resources);

                    using (var cn = GetSqlConnection())
                    {
                        // Each returned row is a partial Resource holding an id and a count; rows
                        // for ids not in the input list cause the Single below to throw.
                        foreach (var rc in cn.Query<Resource>(
                            "cnfg_Resources_MonitorViewsCount",
                            p, commandType: CommandType.StoredProcedure))
                        {
                            // Single throws when no input resource matches the row's id, or when
                            // the input list holds two resources with the same id. Input resources
                            // with no returned row keep their existing count.
                            resources.Single(r => r.ResourceId == rc.ResourceId).MonitorViewsCount = rc.MonitorViewsCount;
                        }
                    }
                }
            }
            
            return resources;
        }

        /// <summary>
        /// Same guard and table parameter as BulkUpdate, but with no log entry; it calls the bulk
        /// delete procedure instead.
        /// </summary>
        public void BulkDelete(List<VALRITO.Libraries.Model.Config.Resource> resources, Guid correlationId)
        {
            if (resources != null)
            {
                if (resources.Count() > 0)
                {
                    var p = new DynamicParameters();
                    p.AddResourcesTable(resources);
                    p.Add("@domainUser", currentUser);
                    p.Add("@correlationId", correlationId);

                    Execute(p, "cnfg_Resources_BulkDelete");
                }
            }
        }


        /// <summary>
        /// Same guard and table parameter as BulkUpdate; all resources are inserted by one
        /// procedure call.
        /// </summary>
        public void BulkInsert(List<VALRITO.Libraries.Model.Config.Resource> resources, Guid correlationId)
        {
            if (resources != null)
            {
                if (resources.Count() > 0)
                {
                    var p = new DynamicParameters();
                    p.AddResourcesTable(resources);
                    p.Add("@domainUser", currentUser);
                    p.Add("@correlationId", correlationId);

                    Execute(p, "cnfg_Resources_BulkInsert");
                }
            }
        }
        /// <summary>
        /// Update in database the specified Resource
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="correlationId"></param>
        /// <returns></returns>
        public VALRITO.Libraries.Model.Config.Resource Update(VALRITO.Libraries.Model.Config.Resource resource, Guid correlationId)
        {
            // The helper classes get the same connection string and user, so their connections
            // open inside the transaction scope below and the audit user matches.
            var autoHealings = new AutoHealings(connectionString, currentUser);
            var customMetaDatas = new CustomMetaDatas(connectionString, currentUser);
            var articles = new Articles(connectionString, currentUser);

            // Only these columns go to the update procedure; name, description, agent, status and
            // log text are not sent by this method.
            var p = new DynamicParameters();
            p.Add("@resourceId", resource.ResourceId);
            p.Add("@website", resource.WebSite);
            p.Add("@isDeleted", resource.IsDeleted);
            p.Add("@expectedOkStatusCode", resource.ExpectedOkStatusCode);
            p.Add("@expectedWarningStatusCode", resource.ExpectedWarningStatusCode);
            p.Add("@expectedErrorStatusCode", resource.ExpectedErrorStatusCode);
            p.Add("@expectedUnavailableStatusCode", resource.ExpectedUnavailableStatusCode);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // TransactionScopeOption.Required joins an existing ambient transaction or starts a
            // new one. If anything below throws before Complete, disposing the scope rolls back
            // every step, including the work done by the helper classes.
            using (var transaction = new TransactionScope(TransactionScopeOption.Required))
            {
                // The stored auto healings and custom metadata are loaded before any change,
                // because the delete steps compare the incoming object against this earlier state.
                var ahs = autoHealings.SelectByResourceId(resource.ResourceId.Value);
                var cmds = customMetaDatas.SelectByResourceId(resource.ResourceId.Value);

                // Deletions run before the update and the inserts, so removed auto healings are
                // gone before new or changed ones are written. A null AutoHealings list on the
                // resource is treated as empty, which deletes every stored auto healing.
                DeleteAutoHealingsInResource(resource, ahs, correlationId);

                // When CustomMetaDatas is null the stored metadata is left alone; an empty,
                // non-null list is passed on to the helper with the stored set.
                if (resource.CustomMetaDatas != null)
                {
                    customMetaDatas.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(resource, cmds, correlationId);
                }

                // The returned list is discarded; QueryMultiSelect is used here only to run the
                // update procedure inside the transaction.
                QueryMultiSelect(p, "cnfg_Resources_Update", GetDataToFetch_Single(),
                    r => r.ResourceId.Value);

                // Auto healings with an id are updated and those without are inserted, after the
                // deletions above.
                InsertOrUpdateAutoHealingsInResource(resource, correlationId);

                if (resource.CustomMetaDatas != null)
                {
                    // Receives the same stored metadata list loaded at the start of the scope, so
                    // insert-or-update decisions are made against the state before this update.
                    customMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(resource, cmds, correlationId);
                }

                // The null-conditional operators send null category or application ids when the
                // resource has none, rather than throwing.
                articles.LinkToResourcesCategoriesApplications(resource.Articles, resource.ResourceId.Value, resource.Category?.CategoryId, resource.Application?.ApplicationId, correlationId);

                transaction.Complete();
            }

            // The reload happens after the scope is disposed, so it reads the committed state,
            // including ids the database assigned to newly inserted auto healings.
            return SelectById(resource.ResourceId.Value);
        }

        /// <summary>
        /// Mark Resource as deleted in database
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="correlationId"></param>
        public void Delete(int resourceId, Guid correlationId)
        {
            // Only the id, user and correlation id are sent; the procedure decides how the row is
            // marked deleted.
            var p = new DynamicParameters();
            p.Add("@resourceId", resourceId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_Resources_Delete");
        }

        /// <inheritdoc />
        public List<ResourceStatus> SelectAllStatusByMessageViewId(int monitorViewId)
        {
            var p = new DynamicParameters();
            p.Add("@messageViewId", monitorViewId);
            // The using declaration keeps the connection open until the method returns, and ToList
            // reads every row before that happens.
            using var cn = GetSqlConnection();
            return cn.Query<ResourceStatus>("cnfg_Resources_Status_SelectByMessageViewId", p,
                commandType: CommandType.StoredProcedure).ToList();
        }

        /// <inheritdoc />
        protected List<VALRITO.Libraries.Model.Config.Resource> Query(DynamicParameters p,
            string procedureName)
        {
            // Tracks the resource the previous row belonged to so joined rows for the same id are
            // merged into one object.
            VALRITO.Libraries.Model.Config.Resource currentResource = null;

            var resources = new List<VALRITO.Libraries.Model.Config.Resource>();


            // Rows are grouped only when rows with the same id are adjacent: ids 5,5,7 give two
            // resources, while 5,7,5 give three list entries. The procedure therefore has to
            // return a resource's rows together.
            using (var cn = GetSqlConnection())
            {
                cn.Query<VALRITO.Libraries.Model.Config.Resource, MonitorAgent, Category, Application,
                        VALRITO.Libraries.Model.Config.Resource>(procedureName,
                        (r, s, c, a) =>
                        {
                            // A row whose id differs from the previous row's starts a new
                            // resource; otherwise the row's own Resource instance is dropped and
                            // its joined objects go onto the current one.
                            if (!(currentResource != null && currentResource.ResourceId == r.ResourceId))
                            {
                                resources.Add(r);
                                currentResource = r;
                            }

                            // Dapper passes null for a split part whose columns are all null, such
                            // as a resource without a category; the null check keeps a value set
                            // by an earlier row from being cleared.
                            if (s != null)
                            {
                                currentResource.MonitorAgent = s;
                            }

                            if (c != null)
                            {
                                currentResource.Category = c;
                            }

                            if (a != null)
                            {
                                currentResource.Application = a;
                            }

                            return currentResource;
                        }, p,
                        commandType: CommandType.StoredProcedure,
                        splitOn: "MonitorAgentId,CategoryId,ApplicationId");
            }

            return resources;
        }


        /// <summary>
        /// Does the same adjacent-row grouping as Query, but builds ResourceExcluded objects for
        /// the excluded-resources procedure.
        /// </summary>
        private List<ResourceExcluded> Query_Excluded(DynamicParameters p,
        string procedureName)
        {
            ResourceExcluded currentResource = null;

            var resources = new List<ResourceExcluded>();


            using (var cn = GetSqlConnection())
            {
                cn.Query<ResourceExcluded, MonitorAgent, Category, Application, ResourceExcluded>(procedureName,
                    (r, ma, c, a) =>
                    {
                        // A new object starts only when the resource id changes from the previous
                        // row, so duplicate rows for one resource collapse into a single entry.
                        if (!(currentResource != null && currentResource.ResourceId == r.ResourceId))
                        {
                            resources.Add(r);
                            currentResource = r;
                        }

                        if (ma != null)
                        {
                            currentResource.MonitorAgent = ma;
                        }

                        if (c != null)
                        {
                            currentResource.Category = c;
                        }

                        if (a != null)
                        {
                            currentResource.Application = a;
                        }

                        return currentResource;
                    }, p,
                    commandType: CommandType.StoredProcedure,
                    splitOn: "MonitorAgentId,CategoryId,ApplicationId");
            }

            return resources;
        }

        /// <inheritdoc />
        protected List<VALRITO.Libraries.Model.Config.Resource> QueryWithAutoHealing(DynamicParameters p,
            string procedureName)
        {
            // Extends Query's grouping with a fifth split part, so each resource collects all of
            // its auto healing rows.
            VALRITO.Libraries.Model.Config.Resource currentResource = null;

            var resources = new List<VALRITO.Libraries.Model.Config.Resource>();


            using (var cn = GetSqlConnection())
            {
                cn.Query<VALRITO.Libraries.Model.Config.Resource, MonitorAgent, Category, Application, AutoHealing,
                        VALRITO.Libraries.Model.Config.Resource>(procedureName,
                        (r, ma, c, a, ah) =>
                        {
                            if (!(currentResource != null && currentResource.ResourceId == r.ResourceId))
                            {
                                resources.Add(r);
                                currentResource = r;
                                // The list is replaced when a resource is first seen, so any
                                // AutoHealings value on the mapped row is discarded. A resource
                                // whose rows carry no auto healing still ends up with an empty
                                // list rather than null.
                                currentResource.AutoHealings = new List<AutoHealing>();
                            }

                            if (ma != null)
                            {
                                currentResource.MonitorAgent = ma;
                            }

                            if (c != null)
                            {
                                currentResource.Category = c;
                            }

                            if (a != null)
                            {
                                currentResource.Application = a;
                            }

                            if (ah != null)
                            {
                                // Every non-null auto healing row is appended; for example, rows
                                // (5, healing A), (5, healing B), (7, none) give resource 5 two
                                // entries and resource 7 none. Repeated rows would be appended
                                // twice.
                                currentResource.AutoHealings.Add(ah);
                            }

                            return currentResource;
                        }, p,
                        commandType: CommandType.StoredProcedure,
                        splitOn: "MonitorAgentId,CategoryId,ApplicationId,AutoHealingId");
            }

            return resources;
        }

        /// <summary>
        /// Builds both list caches together on first use and then returns one of them; later calls
        /// skip the build and reuse the same list objects.
        /// </summary>
        private List<QueryMultiSelectData<VALRITO.Libraries.Model.Config.Resource>> GetDataToFetch(bool includeCustomMetaData = false)
        {
            if (_dataToFetch == null)
            {
                // The first set of read methods covers the resource and its agent, category,
                // application and auto healings.
                _dataToFetch_withCustomMetaData = MakeReadMethods<VALRITO.Libraries.Model.Config.Resource, MonitorAgent, Category, Application, AutoHealing>();

                // The custom-metadata reader is appended last so that dropping it only needs a cut
                // at the front.
                _dataToFetch_withCustomMetaData.Add(
                    MakeReadMethod<VALRITO.Libraries.Model.Config.Resource, CustomMetaData>(
                        DefaultReadMethod_CustomMetaDataFilterResult<VALRITO.Libraries.Model.Config.Resource>, null, null, null));

                // _dataToFetch holds the first four entries of the longer list, which leaves out
                // the appended custom-metadata reader when MakeReadMethods yields at least four
                // entries.
                _dataToFetch = _dataToFetch_withCustomMetaData.Take(4).ToList();
            }

            if (includeCustomMetaData)
            {
                return _dataToFetch_withCustomMetaData;
            }
            else
            {
                return _dataToFetch;
            }


        }

        /// <summary>
        /// Built once per instance and reused by SelectById, SelectByName and Update.
        /// </summary>
        private List<QueryMultiSelectData<VALRITO.Libraries.Model.Config.Resource>> GetDataToFetch_Single()
        {
            if (_dataToFetch_Single == null)
            {
                // The joined agent, category and application use single-object readers and the
                // auto healings a list reader; the custom-metadata reader sits last, as in the
                // list cache.
                _dataToFetch_Single = MakeReadMethods<VALRITO.Libraries.Model.Config.Resource, MonitorAgent, Category,
                    Application, AutoHealing, CustomMetaData>(
                    DefaultReadMethod_Object_Single<VALRITO.Libraries.Model.Config.Resource, MonitorAgent>,
                    DefaultReadMethod_Object_Single<VALRITO.Libraries.Model.Config.Resource, Category>,
                    DefaultReadMethod_Object_Single<VALRITO.Libraries.Model.Config.Resource, Application>,
                    DefaultReadMethod_List_Single<VALRITO.Libraries.Model.Config.Resource, AutoHealing>,
                    DefaultReadMethod_CustomMetaDatasIn<VALRITO.Libraries.Model.Config.Resource>);
            }

            return _dataToFetch_Single;
        }

        /// <summary>
        /// Delete all AutoHealings that exists in the database but not in the Resource object in parameter
        /// </summary>
        /// <param name="resource">Resource</param>
        /// <param name="oldAutoHealings">AutoHealings loaded from database</param>
        /// <param name="correlationId"></param>
        private void DeleteAutoHealingsInResource(VALRITO.Libraries.Model.Config.Resource resource,
            List<AutoHealing> oldAutoHealings, Guid correlationId)
        {
            // A null list is replaced on the resource object itself, so after Update the caller's
            // resource holds an empty list instead of null.
            if (resource.AutoHealings == null)
            {
                resource.AutoHealings = new List<AutoHealing>();
            }


            // Except keeps each stored auto healing the comparer finds no match for on the
            // resource. For example, if three are stored and the resource still holds one of them,
            // the other two are deleted.
            var deletedAutoHealings = oldAutoHealings.Except(resource.AutoHealings, new AutoHealing_Id_Comparer())
                .ToList();
            var ah = new AutoHealings(connectionString, currentUser);
            foreach (var ahDeleted in deletedAutoHealings)
            {
                // The WithoutTransaction_ variant is used so the delete joins the ambient
                // TransactionScope opened in Update rather than committing on its own.
                ah.WithoutTransaction_Delete(ahDeleted, correlationId);
            }
        }

        /// <summary>
        /// Insert or update AH in the Resource
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="correlationId"></param>
        private void InsertOrUpdateAutoHealingsInResource(VALRITO.Libraries.Model.Config.Resource resource, Guid correlationId)
        {
            // With a null or empty list nothing is written; removals were already done by
            // DeleteAutoHealingsInResource.
            if (resource.AutoHealings != null && resource.AutoHealings.Count > 0)
            {
                var ah = new AutoHealings(connectionString, currentUser);
                foreach (var ahToHandle in resource.AutoHealings)
                {
                    // The presence of an AutoHealingId is what selects update over insert, so a
                    // new auto healing must arrive with no id set.
                    if (ahToHandle.AutoHealingId.HasValue)
                    {
                        ah.WithoutTransaction_Update(ahToHandle, correlationId);
                    }
                    else
                    {
                        ah.WithoutTransaction_Insert(ahToHandle, correlationId);
                    }
                }
            }
        }
    }
}
