/*
 * Reads and writes log view configurations through stored procedures, using Dapper parameters and
 * helpers inherited from the base class. Full reads run one procedure whose result sets are spread
 * over each LogView by the cached reader list from GetDataToFetch, keyed by LogViewId. Light reads
 * and counts skip that reader list. Insert and Update write the view row and all of its child
 * collections inside one TransactionScope. They then reload the view with SelectById, so callers
 * get the stored state rather than the object they passed in.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using static VALRITO.Libraries.DAL.Base.DataAccess;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    /// <summary>
    /// Log view data access. connectionString and currentUser come from the base class and are
    /// handed to every helper data-access object created in Insert and Update.
    /// </summary>
    public class LogViews : MessageViews
    {
        /// <summary>
        /// Reader list built once per instance by GetDataToFetch and reused by every full read on
        /// that instance.
        /// </summary>
        private List<QueryMultiSelectData<LogView>> _dataToFetch;

        public LogViews(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Unpaged full read. Only includeDeleted is sent, so paging, filter and tag parameters are
        /// left to the procedure's defaults.
        /// </summary>
        public List<LogView> SelectAll(bool includeDeleted)
        {
            var dapperParameters = new DynamicParameters();
            dapperParameters.Add("@includeDeleted", includeDeleted);

            return QueryMultiSelect<LogView>(dapperParameters, "cnfg_LogViews_SelectAll", GetDataToFetch(),
                lv => lv.LogViewId.Value);
        }

        public List<LogView> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "",
            string orderBy = null, List<int> tagIds = null)
        {
            var dapperParameters = new DynamicParameters();
            dapperParameters.Add("@includeDeleted", includeDeleted);
            dapperParameters.Add("@numberOfItems", numberOfItems);
            dapperParameters.Add("@page", page);
            // Filter and order are sent only when non-empty, so an empty string reaches the
            // procedure as an absent parameter rather than as "".
            if (!string.IsNullOrEmpty(filter))
            {
                dapperParameters.Add("@filter", filter);
            }

            if (!string.IsNullOrEmpty(orderBy))
            {
                dapperParameters.Add("@orderBy", orderBy);
            }

            // Tag ids travel as a table-valued parameter built by AddIntTable.
            dapperParameters.AddIntTable(tagIds, "tagIds");

            return QueryMultiSelect<LogView>(dapperParameters, "cnfg_LogViews_SelectAll", GetDataToFetch(),
                lv => lv.LogViewId.Value);
        }

        /// <summary>
        /// Same parameters as the paged SelectAll, but reads the light procedure through
        /// QueryLightWithTags instead of the full multi-result reader list.
        /// </summary>
        public List<LogView> SelectAllLight(bool includeDeleted, int numberOfItems, int page, string filter = "",
            string orderBy = null, List<int> tagIds = null)

        {
            var dapperParameters = new DynamicParameters();
            dapperParameters.Add("@includeDeleted", includeDeleted);
            dapperParameters.Add("@numberOfItems", numberOfItems);
            dapperParameters.Add("@page", page);
            if (!string.IsNullOrEmpty(filter))
            {
                dapperParameters.Add("@filter", filter);
            }

            if (!string.IsNullOrEmpty(orderBy))
            {
                dapperParameters.Add("@orderBy", orderBy);
            }

            dapperParameters.AddIntTable(tagIds, "tagIds");
            return QueryLightWithTags<LogView>(dapperParameters, "cnfg_LogViews_SelectAllLight");
        }

        /// <summary>
        /// Counts with the same includeDeleted, filter and tag rules as the paged SelectAll, so a
        /// page count can be derived from it. With 45 matches and numberOfItems 20, the caller
        /// needs 3 pages.
        /// </summary>
        public int CountAll(bool includeDeleted, string filter = "", List<int> tagIds = null)
        {
            var dapperParameters = new DynamicParameters();
            dapperParameters.Add("@includeDeleted", includeDeleted);
            if (!string.IsNullOrEmpty(filter))
            {
                dapperParameters.Add("@filter", filter);
            }

            dapperParameters.AddIntTable(tagIds, "tagIds");
            return Count(dapperParameters, "cnfg_LogViews_CountAll");
        }

        /// <summary>
        /// Returns null when the procedure yields no view. SingleOrDefault throws if it yields more
        /// than one.
        /// </summary>
        public LogView SelectById(int logViewId)
        {
            var dapperParameters = new DynamicParameters();
            // The id is sent under the name @messageViewId, which is the parameter this procedure
            // is called with.
            dapperParameters.Add("@messageViewId", logViewId);

            return QueryMultiSelect<LogView>(dapperParameters, "cnfg_LogViews_SelectById", GetDataToFetch(),
                lv => lv.LogViewId.Value).SingleOrDefault();
        }

        public LogView SelectByName(string name)
        {
            var dapperParameters = new DynamicParameters();
            // The name is sent as @messageViewName. At most one match is expected, as in
            // SelectById.
            dapperParameters.Add("@messageViewName", name);

            return QueryMultiSelect<LogView>(dapperParameters, "cnfg_LogViews_SelectByName", GetDataToFetch(),
                lv => lv.LogViewId.Value).SingleOrDefault();
        }

        /// <summary>
        /// Creates the view and all of its child rows in one transaction, then reloads the result.
        /// Children are written after the view row, because they need the id it returns.
        /// </summary>
        public LogView Insert(LogView logView, Guid correlationId)
        {
            var displayFieldsDb = new DisplayFields(connectionString, currentUser);
            var filterGroupsDb = new FilterGroups(connectionString, currentUser);
            var logAgentsDb = new LogAgents(connectionString, currentUser);
            var rolesDb = new Roles(connectionString, currentUser);
            var permissionsDb = new Permissions(connectionString, currentUser);
            var articleTagsDb = new ArticleTags(connectionString, currentUser);

            // Insert passes false, so the IsActive and deleted flags are left out of the insert
            // parameters, unlike Update.
            var dapperParameters = CreateDefaultInsertUpdateParameters(logView, correlationId, false);

            LogView item;
            // Every write below runs under this ambient transaction. If any call throws before
            // Complete, disposing the scope rolls all of them back together.
            using (var scope = new TransactionScope())
            {
                // The insert procedure returns the new row through the same reader list as the
                // selects. The id read from that row is the only part used.
                item = QueryMultiSelect<LogView>(dapperParameters, "cnfg_LogViews_Insert", GetDataToFetch(),
                        lv => lv.LogViewId.Value)
                    .SingleOrDefault();

                // Copies the new id onto the caller's object, because every child write below
                // reads logView.LogViewId.Value.
                logView.LogViewId = item.LogViewId;

                // Null is passed as the existing set in these child writes, since a new view has
                // no stored children to compare against.
                InsertOrUpdateRolesAndPermissions(logView, null, rolesDb, permissionsDb, correlationId);
                displayFieldsDb.WithoutTransaction_InsertOrUpdateCustomizedColumnsInMessageView(
                    logView.LogViewId.Value, logView.CustomizedColumns, null, correlationId);
                displayFieldsDb.WithoutTransaction_InsertOrUpdateFieldsInLogView(
                    logView.LogViewId.Value, logView.AvailableDisplayFields, null, correlationId);
                logAgentsDb.WithoutTransaction_InsertOrUpdateLogAgentsInLogView(
                    logView.LogViewId.Value, logView.LogAgents, null, correlationId);

                // Filter group and filter ids on the incoming object are cleared before the filter
                // groups are written below with no existing set.
                filterGroupsDb.ClearFilterGroupIdsAndFilterIds(logView.SearchFields);
                filterGroupsDb.ClearFilterGroupIdsAndFilterIds(logView.Restrictions);
                filterGroupsDb.ClearFilterGroupIdsAndFilterIds(logView.PostGroupFilterGroups);

                displayFieldsDb.WithoutTransaction_LogViewGroupBy_InsertOrUpdate(logView, null, correlationId);

                filterGroupsDb.WithoutTransaction_InsertOrUpdate(logView.LogViewId.Value,
                    RestrictionType.SearchField, logView.SearchFields, null, correlationId);
                filterGroupsDb.WithoutTransaction_InsertOrUpdate(logView.LogViewId.Value,
                    RestrictionType.Restriction, logView.Restrictions, null, correlationId);
                // Post-group filter groups are stored with RestrictionType.SearchField. Update
                // tells them apart from plain search fields by IsPostGroup.
                filterGroupsDb.WithoutTransaction_InsertOrUpdate(logView.LogViewId.Value,
                    RestrictionType.SearchField, logView.PostGroupFilterGroups, null, correlationId);

                // Endpoints, message types, services and systems are inserted one procedure call
                // per item by the helpers at the bottom of this class.
                InsertEndPointsInMessageView(logView, correlationId);
                InsertIntegrationsInMessageView(logView.LogViewId, logView.Integrations, correlationId);
                InsertMessageTypesInMessageView(logView, correlationId);
                InsertServicesInMessageView(logView, correlationId);
                InsertSystemsInMessageView(logView, correlationId);
                articleTagsDb.InsertOrUpdateTagsInMessageView(logView.LogViewId.Value, logView.Tags, null,
                    correlationId);

                // Commits the transaction. Without this call, leaving the using block rolls every
                // write back.
                scope.Complete();
            }

            // Reloads after the scope is disposed, so the returned object reflects the committed
            // rows and not the input.
            return SelectById(item.LogViewId.Value);
        }

        /// <summary>
        /// Replaces a view's stored configuration with the given object. It snapshots the current
        /// children, deletes those no longer wanted, updates the view row, then inserts or updates
        /// children. All of this happens in one transaction, and the view is reloaded at the end.
        /// </summary>
        public LogView Update(LogView logView, Guid correlationId)
        {
            var rolesDb = new Roles(connectionString, currentUser);
            var displayFieldsDb = new DisplayFields(connectionString, currentUser);
            var searchFieldsDb = new SearchFields(connectionString, currentUser);
            var filterGroupsDb = new FilterGroups(connectionString, currentUser);
            var logAgentsDb = new LogAgents(connectionString, currentUser);
            var permissionsDb = new Permissions(connectionString, currentUser);
            var articleTagsDb = new ArticleTags(connectionString, currentUser);

            // Unlike Insert, Update includes the IsActive and deleted flags and adds the id to
            // update.
            var dapperParameters = CreateDefaultInsertUpdateParameters(logView, correlationId);
            dapperParameters.Add("@messageViewId", logView.LogViewId);

            using (var scope = new TransactionScope())
            {
                // All current child sets are read before any delete. The delete and
                // insert-or-update calls below each get the same snapshot to compare the incoming
                // lists against.
                var messageViewRoles = SelectRoles(logView, rolesDb, permissionsDb);
                var customizedColumnsToUpdate =
                    displayFieldsDb.SelectForMessageView(logView.LogViewId.Value);
                var fieldsInLogViewToUpdate = displayFieldsDb.SelectFieldsForLogView(logView.LogViewId.Value);
                var logViewGroupBy = displayFieldsDb.SelectLogViewGroupBy(logView.LogViewId.Value);
                var logAgentsInLogView = logAgentsDb.SelectAllByLogViewId(logView.LogViewId.Value, true);

                // One query returns every filter group of the view. The three filters below split
                // it by restriction type and IsPostGroup, matching the three lists on the LogView.
                var logViewFilterGroups = filterGroupsDb.SelectByLogView(logView.LogViewId.Value);
                var searchFieldsToUpdate = logViewFilterGroups
                    .Where(fg => fg.RestrictionType == RestrictionType.SearchField && !fg.IsPostGroup).ToList();
                var restrictionsToUpdate = logViewFilterGroups
                    .Where(fg => fg.RestrictionType == RestrictionType.Restriction && !fg.IsPostGroup).ToList();
                var fgPostGroupToUpdate = logViewFilterGroups
                    .Where(fg => fg.RestrictionType == RestrictionType.SearchField && fg.IsPostGroup).ToList();

                var articleTagsChildFilters =
                    articleTagsDb.SelectByMessageViewId(logView.LogViewId.Value, true);

                // Tags are the first children pruned, using the snapshot read just above.
                articleTagsDb.DeleteTagsInMessageView(logView.LogViewId.Value, logView.Tags, articleTagsChildFilters,
                    correlationId);

                // Each delete gets both the incoming list and the stored snapshot. This lets it
                // remove stored rows that the incoming list no longer holds.
                DeleteRolesAndPermissions(logView, messageViewRoles, rolesDb, permissionsDb, correlationId);
                displayFieldsDb.WithoutTransaction_DeleteCustomizedColumnsInMessageView(logView.LogViewId.Value,
                    logView.CustomizedColumns, customizedColumnsToUpdate, correlationId);
                displayFieldsDb.WithoutTransaction_DeleteFieldsInLogView(logView.LogViewId.Value,
                    logView.AvailableDisplayFields, fieldsInLogViewToUpdate, correlationId);
                displayFieldsDb.WithoutTransaction_LogViewGroupBy_Delete(logView, logViewGroupBy, correlationId);
                logAgentsDb.WithoutTransaction_DeleteLogAgentsInLogView(logView.LogViewId.Value, logView.LogAgents,
                    logAgentsInLogView, correlationId);
                filterGroupsDb.WithoutTransaction_Delete(logView.LogViewId.Value, RestrictionType.SearchField,
                    logView.SearchFields, searchFieldsToUpdate, correlationId);
                filterGroupsDb.WithoutTransaction_Delete(logView.LogViewId.Value, RestrictionType.Restriction,
                    logView.Restrictions, restrictionsToUpdate, correlationId);
                filterGroupsDb.WithoutTransaction_Delete(logView.LogViewId.Value, RestrictionType.SearchField,
                    logView.PostGroupFilterGroups, fgPostGroupToUpdate, correlationId);

                // The view row is updated only after the stale children are removed. The returned
                // row is discarded, because the method reloads with SelectById at the end.
                QueryMultiSelect<LogView>(dapperParameters, "cnfg_LogViews_Update", GetDataToFetch(),
                        lv => lv.LogViewId.Value)
                    .SingleOrDefault();

                // The insert-or-update calls reuse the same snapshots the deletes got. This lets
                // them tell existing rows from new ones.
                InsertOrUpdateRolesAndPermissions(logView, messageViewRoles, rolesDb, permissionsDb, correlationId);
                displayFieldsDb.WithoutTransaction_InsertOrUpdateCustomizedColumnsInMessageView(
                    logView.LogViewId.Value, logView.CustomizedColumns, customizedColumnsToUpdate,
                    correlationId);
                displayFieldsDb.WithoutTransaction_InsertOrUpdateFieldsInLogView(
                    logView.LogViewId.Value, logView.AvailableDisplayFields, fieldsInLogViewToUpdate,
                    correlationId);

                displayFieldsDb.WithoutTransaction_LogViewGroupBy_InsertOrUpdate(logView, logViewGroupBy,
                    correlationId);
                logAgentsDb.WithoutTransaction_InsertOrUpdateLogAgentsInLogView(
                    logView.LogViewId.Value, logView.LogAgents, logAgentsInLogView, correlationId);
                filterGroupsDb.WithoutTransaction_InsertOrUpdate(logView.LogViewId.Value,
                    RestrictionType.SearchField, logView.SearchFields, searchFieldsToUpdate, correlationId);
                filterGroupsDb.WithoutTransaction_InsertOrUpdate(logView.LogViewId.Value,
                    RestrictionType.Restriction, logView.Restrictions, restrictionsToUpdate, correlationId);
                filterGroupsDb.WithoutTransaction_InsertOrUpdate(logView.LogViewId.Value,
                    RestrictionType.SearchField, logView.PostGroupFilterGroups, fgPostGroupToUpdate,
                    correlationId);
                // These five collections have no delete or snapshot step here. Their helpers only
                // insert the items present on the incoming object.
                InsertIntegrationsInMessageView(logView.LogViewId, logView.Integrations, correlationId);
                InsertServicesInMessageView(logView, correlationId);
                InsertSystemsInMessageView(logView, correlationId);
                InsertEndPointsInMessageView(logView, correlationId);
                InsertMessageTypesInMessageView(logView, correlationId);
                articleTagsDb.InsertOrUpdateTagsInMessageView(logView.LogViewId.Value, logView.Tags,
                    articleTagsChildFilters, correlationId);

                scope.Complete();
            }

            // Reloads after commit, as Insert does.
            return SelectById(logView.LogViewId.Value);
        }


        /// <summary>
        /// Builds the shared insert/update parameters on top of the base defaults, adding every
        /// LogView display and search flag.
        /// </summary>
        private DynamicParameters CreateDefaultInsertUpdateParameters(LogView logView, Guid correlationId,
            bool includeIsActiveAndDeleted = true)
        {
            var dapperParameters =
                GetDefaultInsertUpdateParameters(logView, correlationId, includeIsActiveAndDeleted);
            dapperParameters.Add("@showLogText", logView.ShowLogText);
            dapperParameters.Add("@showIntegrations", logView.ShowIntegrations);
            dapperParameters.Add("@showSystems", logView.ShowSystems);
            dapperParameters.Add("@showEndpoints", logView.ShowEndPoints);
            dapperParameters.Add("@showSeqNo", logView.ShowSeqNo);
            dapperParameters.Add("@showServices", logView.ShowServices);
            dapperParameters.Add("@showContracts", logView.ShowContracts);
            dapperParameters.Add("@showLogAgents", logView.ShowLogAgents);
            dapperParameters.Add("@showSearchFields", logView.ShowSearchFields);
            dapperParameters.Add("@showRestrictedSearchFields", logView.ShowRestrictedSearchFields);
            // The enum is sent as a byte, so the procedure receives its numeric value.
            dapperParameters.Add("@showCustomizedColumns", (byte)logView.ShowCustomizedColumns);
            dapperParameters.Add("@searchByProcessingStateAllowed", logView.SearchByProcessingStateAllowed);
            dapperParameters.Add("@searchByLogStatusAllowed", logView.SearchByLogStatusAllowed);
            dapperParameters.Add("@messageViewType", logView.MessageViewType);
            dapperParameters.Add("@showMessageTypes", logView.ShowMessageTypes);
            dapperParameters.Add("@autoStartSearch", logView.AutoStartSearch);
            dapperParameters.Add("@groupByLazyLoading", logView.GroupByLazyLoading);
            dapperParameters.Add("@searchByLocalInterchangeIdAllowed", logView.SearchByLocalInterchangeIdAllowed);
            dapperParameters.Add("@displaySearchFieldsCollapsed", logView.DisplaySearchFieldsCollapsed);
            dapperParameters.Add("@lockGroupByFields", logView.LockGroupByFields);
            dapperParameters.Add("@groupDisplayCollapsed", logView.GroupDisplayCollapsed);
            dapperParameters.Add("@groupDisplaySummary", logView.GroupDisplaySummary);
            // GroupCountFilter is dereferenced without a null check, so it must always be set
            // before Insert or Update.
            dapperParameters.Add("@groupCountFilterFrom", logView.GroupCountFilter.From);
            dapperParameters.Add("@groupCountFilterTo", logView.GroupCountFilter.To);
            dapperParameters.Add("@groupSortByDescending", logView.GroupSortByDescending);
            dapperParameters.Add("@groupHeaderLastEvent", logView.GroupHeaderLastEvent);
            // Without a time interval config, the parameter is still added as null, so the
            // procedure always receives it.
            if (logView.TimeIntervalConfig != null)
            {
                dapperParameters.Add("@timeIntervalConfigId", logView.TimeIntervalConfig.TimeIntervalConfigId);
            }
            else
            {
                dapperParameters.Add("@timeIntervalConfigId", null);
            }

            // The display field configuration is read only in the OnDisplayFieldConfiguration
            // mode, so it must be non-null just in that case. Any other mode sends null.
            if (logView.ShowCustomizedColumns == CustomizedColumsConfigurationType.OnDisplayFieldConfiguration)
            {
                dapperParameters.Add("@customizedColumnsOnDisplayFieldConfigurationId",
                    logView.CustomizedColumnsDisplayFieldConfiguration.DisplayFieldConfigurationId);
            }
            else
            {
                dapperParameters.Add("@customizedColumnsOnDisplayFieldConfigurationId", null);
            }

            return dapperParameters;
        }

        /// <summary>
        /// Sends the view id, the current user and the correlation id to the delete procedure. What
        /// the procedure does with the row is up to it.
        /// </summary>
        public void Delete(LogView logView, Guid correlationId)
        {
            var dapperParameters = new DynamicParameters();
            dapperParameters.Add("@logViewId", logView.LogViewId);
            dapperParameters.Add("@domainUser", currentUser);
            dapperParameters.Add("@correlationId", correlationId);
            Execute(dapperParameters, "cnfg_LogViews_Delete");
        }

        /// <summary>
        /// Counterpart to Delete, with the same three parameters sent to the restore procedure.
        /// </summary>
        public void Restore(LogView logView, Guid correlationId)
        {
            var dapperParameters = new DynamicParameters();
            dapperParameters.Add("@logViewId", logView.LogViewId);
            dapperParameters.Add("@domainUser", currentUser);
            dapperParameters.Add("@correlationId", correlationId);
            Execute(dapperParameters, "cnfg_LogViews_Restore");
        }

        /// <summary>
        /// Views reachable by any of the given roles, with the role ids sent as an id table. It is
        /// read with the full reader list.
        /// </summary>
        public List<LogView> SelectByRoles(List<int> roleIds)
        {
            var dapperParameters = new DynamicParameters();
            dapperParameters.AddIdTable(roleIds, "roleIds");

            return QueryMultiSelect<LogView>(dapperParameters, "cnfg_LogViews_SelectByRoles", GetDataToFetch(),
                lv => lv.LogViewId.Value);
        }

        /// <summary>
        /// Paged variant on the same procedure as the unpaged overload. The filter is always sent,
        /// even when empty, and there is no order parameter.
        /// </summary>
        public List<LogView> SelectByRoles(List<int> roleIds, int numberOfItems, int page, string filter = "",
            List<int> tagIds = null)
        {
            var dapperParameters = new DynamicParameters();
            dapperParameters.AddIdTable(roleIds, "roleIds");
            dapperParameters.Add("@numberOfItems", numberOfItems);
            dapperParameters.Add("@page", page);
            dapperParameters.Add("@filter", filter);

            dapperParameters.AddIntTable(tagIds, "tagIds");

            return QueryMultiSelect<LogView>(dapperParameters, "cnfg_LogViews_SelectByRoles", GetDataToFetch(),
                lv => lv.LogViewId.Value);
        }

        /// <summary>
        /// Light role-based read through QueryLight, without the tag handling of SelectAllLight.
        /// </summary>
        public List<LogView> SelectLightByRoles(List<int> roleIds)
        {
            var dapperParameters = new DynamicParameters();
            dapperParameters.AddIdTable(roleIds, "roleIds");

            return QueryLight<LogView>(dapperParameters, "cnfg_LogViews_SelectLightByRoles");
        }

        /// <summary>
        /// Paged light role-based read. Filter and order are sent only when non-empty here, unlike
        /// in the full SelectByRoles overload.
        /// </summary>
        public List<LogView> SelectLightByRoles(List<int> roleIds, int numberOfItems, int page, string filter = "",
            string orderBy = null,
            List<int> tagIds = null)
        {
            var dapperParameters = new DynamicParameters();
            dapperParameters.AddIdTable(roleIds, "roleIds");
            dapperParameters.Add("@numberOfItems", numberOfItems);
            dapperParameters.Add("@page", page);
            if (!string.IsNullOrEmpty(filter))
            {
                dapperParameters.Add("@filter", filter);
            }

            if (!string.IsNullOrEmpty(orderBy))
            {
                dapperParameters.Add("@orderBy", orderBy);
            }

            dapperParameters.AddIntTable(tagIds, "tagIds");
            return QueryLight<LogView>(dapperParameters, "cnfg_LogViews_SelectLightByRoles");
        }

        /// <summary>
        /// Role-based count. The filter is always sent, as in the full paged SelectByRoles.
        /// </summary>
        public int CountByRoles(List<int> roleIds, string filter = "", List<int> tagIds = null)
        {
            var dapperParameters = new DynamicParameters();
            dapperParameters.AddIdTable(roleIds, "roleIds");
            dapperParameters.Add("@filter", filter);

            dapperParameters.AddIntTable(tagIds, "tagIds");
            return Count(dapperParameters, "cnfg_LogViews_CountByRoles");
        }

        /// <summary>
        /// Builds, once per instance, the ordered reader list that QueryMultiSelect uses to fill
        /// each LogView from the procedure's result sets. It starts with the standard readers for
        /// endpoints, integrations, message types, roles, services and systems, then appends custom
        /// ones.
        /// </summary>
        private List<QueryMultiSelectData<LogView>> GetDataToFetch()
        {
            // Later calls reuse the cached list instead of rebuilding the reader closures.
            if (_dataToFetch != null) return _dataToFetch;

            _dataToFetch = MakeReadMethods<LogView, EndPoint, Integration, MessageType, Role, Service, Model.Config.System>();

            // These readers are appended after the standard ones, so they run after roles have
            // been filled in.
            _dataToFetch.AddRange(new List<QueryMultiSelectData<LogView>>()
            {
                MakeReadMethod<LogView, UserInRole>((tpl, lvD, g) =>
                {
                    // Dapper multi-mapping split at the RoleId column: the columns before it map
                    // to the int view id, and RoleId onward maps to a UserInRole. For a row such
                    // as (7, RoleId 3, user fields), the user is added to role 3 of view 7.
                    g.Read<int, UserInRole, int>(
                        (id, uir) =>
                        {
                            // The lookup depends on Roles already being filled by the Role reader
                            // earlier in the list. A user whose role is not on that view is
                            // dropped.
                            var role = lvD[id].Roles.FirstOrDefault(r => r.RoleId == uir.RoleId);
                            if (role != null)
                            {
                                // The Users list is created lazily, on the first user that arrives
                                // for a role.
                                if (role.Users == null)
                                {
                                    role.Users = new List<User>();
                                }

                                role.Users.Add(uir);
                            }
                            // The mapped value is unused, and ToList forces the mapping to run
                            // over every row.
                            return 1;
                        }, "RoleId").ToList();
                }),

                MakeReadMethod<LogView, LogAgent>(),
                MakeReadMethod<LogView, TimeIntervalConfig>(),
                MakeReadMethod<LogView, ArticleTag>(null, "ArticleTagId", null, "Tags"),
                MakeReadMethod<LogView, List<DisplayField>>((tpl, lvD, g) =>
                {
                    // This reader does not consume a result set. It sets CustomizedColumns to a
                    // new empty list on every loaded view, replacing whatever was there.
                    foreach (var kvp in lvD)
                    {
                        kvp.Value.CustomizedColumns = new List<DisplayField>();
                    }
                })
            });

            return _dataToFetch;
        }

        /// <summary>
        /// Inserts one endpoint link per item, each with its artifact renaming. A null or empty
        /// list returns before any call is made.
        /// </summary>
        private void InsertEndPointsInMessageView(LogView logView, Guid correlationId)
        {
            if (logView.EndPoints == null || logView.EndPoints.Count == 0)
            {
                return;
            }

            foreach (var endPoint in logView.EndPoints)
            {
                var dapperParameters = new DynamicParameters();
                dapperParameters.Add("@endPointId", endPoint.EndPointId);
                dapperParameters.Add("@messageViewId", logView.LogViewId);
                dapperParameters.Add("@artifactRenaming", endPoint.ArtifactRenaming);
                dapperParameters.Add("@domainUser", currentUser);
                dapperParameters.Add("@correlationId", correlationId);
                Execute(dapperParameters, "cnfg_EndPointsInMessageViews_Insert");
            }
        }

        /// <summary>
        /// Same pattern as the endpoint insert, for message types.
        /// </summary>
        private void InsertMessageTypesInMessageView(LogView logView, Guid correlationId)
        {
            if (logView.MessageTypes == null || logView.MessageTypes.Count == 0)
            {
                return;
            }

            foreach (var messageType in logView.MessageTypes)
            {
                var dapperParameters = new DynamicParameters();
                dapperParameters.Add("@messageTypeId", messageType.MessageTypeId);
                dapperParameters.Add("@messageViewId", logView.LogViewId);
                dapperParameters.Add("@artifactRenaming", messageType.ArtifactRenaming);
                dapperParameters.Add("@domainUser", currentUser);
                dapperParameters.Add("@correlationId", correlationId);
                Execute(dapperParameters, "cnfg_MessageTypesInMessageViews_Insert");
            }
        }

        /// <summary>
        /// Only null is checked here; an empty list simply makes no calls.
        /// </summary>
        private void InsertServicesInMessageView(LogView logView, Guid correlationId)
        {
            if (logView.Services == null)
            {
                return;
            }

            foreach (var service in logView.Services)
            {
                var dapperParameters = new DynamicParameters();
                dapperParameters.Add("@serviceId", service.ServiceId);
                dapperParameters.Add("@messageViewId", logView.LogViewId);
                dapperParameters.Add("@artifactRenaming", service.ArtifactRenaming);
                dapperParameters.Add("@domainUser", currentUser);
                dapperParameters.Add("@correlationId", correlationId);
                Execute(dapperParameters, "cnfg_ServicesInMessageViews_Insert");
            }
        }

        /// <summary>
        /// Same pattern as the endpoint insert, for systems.
        /// </summary>
        private void InsertSystemsInMessageView(LogView logView, Guid correlationId)
        {
            if (logView.Systems == null || logView.Systems.Count == 0)
            {
                return;
            }

            foreach (var system in logView.Systems)
            {
                var dapperParameters = new DynamicParameters();
                dapperParameters.Add("@systemId", system.SystemId);
                dapperParameters.Add("@messageViewId", logView.LogViewId);
                dapperParameters.Add("@artifactRenaming", system.ArtifactRenaming);
                dapperParameters.Add("@domainUser", currentUser);
                dapperParameters.Add("@correlationId", correlationId);
                Execute(dapperParameters, "cnfg_SystemsInMessageViews_Insert");
            }
        }

        /// <summary>
        /// A User that also carries RoleId, so the multi-mapped reader can route each user row to
        /// its role.
        /// </summary>
        internal class UserInRole : User
        {
            public int RoleId { get; set; }
        }
    }
}
