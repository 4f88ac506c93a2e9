/*
 * Reads and writes monitor views in SQL Server through Dapper, mostly by calling stored procedures
 * with DynamicParameters; Select and Count build ad-hoc SQL through QueryBuilder instead. Some
 * reads flatten joined rows into object graphs in Query, and others feed result sets to reader
 * callbacks that QueryMultiSelect receives from the cached lists built by GetDataToFetch and
 * GetDataToFetchSingle. Insert and Update run inside one TransactionScope and call several sibling
 * data-access classes that share the same connection string and user. Update reads the old links
 * first, deletes links that are gone, updates the row and then inserts or updates the new links.
 * Status-history methods write status snapshots and read them back grouped per view.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using static VALRITO.Libraries.DAL.Base.DataAccess;
using VALRITO.Libraries.DAL.Helpers;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Common.Sql.DAL.Dapper;
using System.Transactions;
using Microsoft.Data.SqlClient;
using VALRITO.Libraries.Model.Config.Comparers;
using VALRITO.Libraries.Model.Config.Types;
using VALRITO.Libraries.Model.Queries.Interfaces;
using VALRITO.Libraries.Model.Queries;

namespace VALRITO.Libraries.DAL.Config
{
    /// <summary>
    /// Inherits connectionString and currentUser from the message-view base class, and passes both
    /// to every helper data-access object it creates.
    /// </summary>
    public class MonitorViews : Base.MessageViews
    {
        /// <summary>
        /// Reader list for procedures that return many views, each row tagged with its view id; it
        /// is built on the first call to GetDataToFetch and then reused for the life of this
        /// instance.
        /// </summary>
        private List<QueryMultiSelectData<MonitorView>> _dataToFetch;
        /// <summary>
        /// Reader list for procedures that return exactly one view, whose child result sets carry
        /// no view id; it is built and cached by GetDataToFetchSingle.
        /// </summary>
        private List<QueryMultiSelectData<MonitorView>> _dataToFetch_Single;

        public MonitorViews(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
        }
		
		/// <summary>
		/// QueryBuilder turns the column selection, the where clauses and the ordering and paging
		/// into SQL text plus parameters for the MonitorView item type. The catch block only
		/// rethrows, so exceptions reach the caller unchanged.
		/// </summary>
		public List<MonitorView> Select(ItemSelect select, List<IQueryWhere> queryWhere, OrderedPagedResult limitResult)
        {
            QueryBuilder qb = new QueryBuilder(currentUser);
            qb.Select(ConfigItemTypes.MonitorView, select, queryWhere, limitResult);
            try
            {
                // The builder's SQL and parameters go together, so both come from the same builder
                // after Select has filled it.
                return QueryRaw(qb.ToString(), qb.Parameters, select);
            }
            catch
            {
                throw;
            }
        }
		
		/// <summary>
		/// Runs builder SQL as plain text with a 300-second timeout and maps columns by name onto
		/// flat MonitorView objects, so no child collections are filled here.
		/// </summary>
		List<MonitorView> QueryRaw(string sql, DynamicParameters p, ItemSelect select)
        {
            using (var sqlConnection = GetSqlConnection())
            {
                // ToList reads every row before the using block disposes the connection.
                return sqlConnection.Query<MonitorView>(sql, p, commandTimeout: 300, commandType: CommandType.Text).ToList();
            }
        }

        /// <summary>
        /// Uses the same builder and where-clause list as Select, so a caller can page with Select
        /// and get the matching total from this method.
        /// </summary>
        public int Count(List<IQueryWhere> queryWhere)
        {
            QueryBuilder qb = new QueryBuilder(currentUser);
            qb.Count(ConfigItemTypes.MonitorView, queryWhere);
            try
            {
                return CountRawQuery(qb.ToString(), qb.Parameters);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Unpaged read that goes through Query, so each view comes back with its agents, alarms,
        /// resources, roles, users and tags.
        /// </summary>
        public IEnumerable<MonitorView> SelectAll(bool includeDeleted)
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            return Query(p, "cnfg_MonitorViews_SelectAll");
        }

        /// <summary>
        /// Paged read through the same procedure as the unpaged overload. Each optional filter
        /// becomes a parameter only when it is set, so the procedure's own default applies to any
        /// filter that is omitted.
        /// </summary>
        public IEnumerable<MonitorView> SelectAll(bool includeDeleted, int numberOfItems,
            int page, string filter = "", int? statusCode = null, int? integrationId = null, string orderBy = null,
            List<int> tagIds = null)
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            // A null or empty filter sends nothing. The text filter is sent as @s here and in
            // CountAll, but as @filter in the light and per-agent methods.
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }
            if (statusCode.HasValue)
            {
                p.Add("@statusCode", statusCode.Value);
            }
            if (integrationId.HasValue)
            {
                p.Add("@integrationId", integrationId.Value);
            }
            if (!string.IsNullOrEmpty(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }

            // Tag ids go as an integer table-valued parameter named tagIds.
            p.AddIntTable(tagIds, "tagIds");

            return Query(p, "cnfg_MonitorViews_SelectAll");
        }

        /// <summary>
        /// Light variant that returns views through QueryLightWithTags instead of the full graph.
        /// Its optional parameters follow the same only-when-set rule as SelectAll.
        /// </summary>
        public List<MonitorView> SelectAllLight(bool includeDeleted, int numberOfItems, int page, string filter = "", int? statusCode = null, int? integrationId = null, string orderBy = null, List<int> tagIds = null)
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter);
            }
            if (!string.IsNullOrEmpty(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }
            if (statusCode.HasValue)
            {
                p.Add("@statusCode", statusCode.Value);
            }
            if (integrationId.HasValue)
            {
                p.Add("@integrationId", integrationId.Value);
            }
            p.AddIntTable(tagIds, "tagIds");

            return QueryLightWithTags<MonitorView>(p, "cnfg_MonitorViews_SelectAllLight");
        }

        /// <summary>
        /// Pages the views tied to one monitor agent. Rows map flat onto MonitorView, so child
        /// collections stay unfilled, and no command timeout is set, so the connection default
        /// applies.
        /// </summary>
        public List<MonitorView> SelectAllByMonitorAgentId(int monitorAgentId, bool includeDeleted, 
            int numberOfItems, int page, string filter = "", string orderBy = null)
        {
            var p = new DynamicParameters();
            p.Add("@monitorAgentId", monitorAgentId);
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter);
            }
            if (!string.IsNullOrEmpty(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }

            // The list is materialised before the connection is disposed at the end of the using
            // block.
            using (var sqlConnection = GetSqlConnection())
            {
                return sqlConnection.Query<MonitorView>("cnfg_MonitorViews_SelectAllByMonitorAgentId",
                    p, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public int CountAllByMonitorAgentId(int monitorAgentId, bool includeDeleted, string filter = "")
        {
            var p = new DynamicParameters();
            p.Add("@monitorAgentId", monitorAgentId);
            p.Add("@includeDeleted", includeDeleted);
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter);
            }

            return Count(p, "cnfg_MonitorViews_CountAllByMonitorAgentId");
        }

        public int CountAll(bool includeDeleted, string filter = "",
            int? statusCode = null, int? integrationId = null, List<int> tagIds = null)
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }
            if (statusCode.HasValue)
            {
                p.Add("@statusCode", statusCode.Value);
            }
            if (integrationId.HasValue)
            {
                p.Add("@integrationId", integrationId.Value);
            }
            p.AddIntTable(tagIds, "tagIds");

            return Count(p, "cnfg_MonitorViews_CountAll");
        }

        /// <summary>
        /// Reads status rows for all views; QueryStatus maps them flat onto MonitorStatus.
        /// </summary>
        public List<MonitorStatus> SelectStatusAll(bool includeDeleted)
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            return QueryStatus(p, "cnfg_MonitorViews_Status_SelectAll");
        }

        /// <summary>
        /// Same status read, limited to the given role ids, which are sent as an id table named
        /// roleIds.
        /// </summary>
        public List<MonitorStatus> SelectStatusByRoles(List<int> roleIds)
        {
            var p = new DynamicParameters();
            p.AddIdTable(roleIds, "roleIds");

            return QueryStatus(p, "cnfg_MonitorViews_Status_SelectByRoles");
        }

        /// <summary>
        /// The procedure takes no inputs, so an empty parameter set is passed, and the full graph
        /// is built by Query.
        /// </summary>
        public List<MonitorView> SelectByRecurrence()
        {
            var p = new DynamicParameters();

            return Query(p, "cnfg_MonitorViews_SelectByAlarmRecurrence").ToList();
        }

        /// <summary>
        /// The attribute is marked as an error, so any call site fails to compile. A null
        /// monitorViewId would throw InvalidOperationException at .Value.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public MonitorView SelectByKey(int? monitorViewId)
        {
            return SelectById(monitorViewId.Value);
        }

        public MonitorView SelectById(int monitorViewId)
        {
            var p = new DynamicParameters();
            p.Add("@messageViewId", monitorViewId);

            return QueryMultiSelect(p, "cnfg_MonitorViews_SelectByKey",
                    GetDataToFetchSingle(),
                    m => m.MonitorViewId.Value)
                .SingleOrDefault();
        }

        /// <summary>
        /// Query starts a new view whenever the id changes, so rows for two different views under
        /// one name make SingleOrDefault throw.
        /// </summary>
        public MonitorView SelectByName(string name)
        {
            var p = new DynamicParameters();
            p.Add("@name", name);

            return Query(p, "cnfg_MonitorViews_SelectByName").SingleOrDefault();
        }

        /// <summary>
        /// Inserts a view and all its links as one unit. The helper objects are created before the
        /// scope, but any connection they open inside it enlists in the ambient transaction by
        /// default, so a failure in any step before Complete rolls back every write.
        /// </summary>
        public MonitorView Insert(MonitorView monitorView, Guid correlationId)
        {
            // False leaves out the is-active and deleted parameters, which only Update sends.
            DynamicParameters p = CreateDefaultInsertUpdateParameters(monitorView, correlationId, false);

            DisplayFields displayFields = new DisplayFields(connectionString, currentUser);
            MonitorAgents monitorAgents = new MonitorAgents(connectionString, currentUser);
            Roles roles = new Roles(connectionString, currentUser);
            Permissions permissions = new Permissions(connectionString, currentUser);
            ArticleTags articleTags = new ArticleTags(connectionString, currentUser);

            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
            {
                // The insert procedure returns the new row and its children through the
                // single-view readers; if it returns nothing, inserted is null and the next line
                // throws.
                MonitorView inserted = QueryMultiSelect(p, "cnfg_MonitorViews_Insert",
                        GetDataToFetchSingle(),
                        m => m.MonitorViewId.Value)
                    .SingleOrDefault();

                // The new id is written back into the caller's object because every link call
                // below reads monitorView.MonitorViewId.Value.
                monitorView.MonitorViewId = inserted.MonitorViewId;

                // Null is passed as the prior role state, because a new view has nothing to
                // compare against.
                InsertOrUpdateRolesAndPermissions(monitorView, null, roles, permissions, correlationId);

                displayFields.WithoutTransaction_InsertOrUpdateCustomizedColumnsInMessageView(
                    monitorView.MonitorViewId.Value,
                    monitorView.CustomizedColumns, null, correlationId);

                monitorAgents.WithoutTransaction_InsertOrUpdateMonitorAgentsInMonitorView(
                    monitorView.MonitorViewId.Value,
                    monitorView.MonitorAgents, null, correlationId);

                // A null collection gives a null id list, and the insert helper then returns
                // without doing anything. GetItemId().Value throws for any item that has no id.
                InsertCategoriesInMonitorView(monitorView.Categories?.Select(c => c.GetItemId().Value).ToList(),
                    monitorView.MonitorViewId.Value, correlationId);

                InsertApplicationsInMonitorView(monitorView.Applications?.Select(c => c.GetItemId().Value).ToList(),
                    monitorView.MonitorViewId.Value, correlationId);

                InsertResourcesInMonitorView(monitorView.Resources?.Select(c => c.GetItemId().Value).ToList(),
                    monitorView.MonitorViewId.Value, correlationId);

                // Null old alarms become an empty list inside the helper, so every alarm on the
                // view takes the insert procedure.
                this.InsertOrUpdateAlarmsInMonitorView(monitorView, null, correlationId);
                this.InsertResourcesExcludedFromMonitorView(monitorView, correlationId);

                this.InsertIntegrationsInMessageView(monitorView.MonitorViewId,
                    monitorView.Integrations, correlationId);

                articleTags.InsertOrUpdateTagsInMessageView(monitorView.MonitorViewId.Value,
                    monitorView.Tags, null, correlationId);

                // The re-read runs inside the scope on the same transaction, so it sees the links
                // written above before they are committed.
                MonitorView m = this.SelectById(inserted.MonitorViewId.Value);

                // Without Complete, disposing the scope rolls everything back, including the rows
                // this method has just returned.
                transactionScope.Complete();
                return m;
            }
        }

        /// <summary>
        /// Updates the view in four phases inside one transaction: snapshot the current links,
        /// delete links that are no longer wanted, update the view row, then insert or update
        /// links. The result is read back after commit.
        /// </summary>
        public MonitorView Update(MonitorView monitorView, Guid correlationId)
        {
            Alarms oldAlarms = new Alarms(this.connectionString, this.currentUser);
            DisplayFields displayFields = new DisplayFields(this.connectionString, this.currentUser);
            MonitorAgents monitorAgents = new MonitorAgents(this.connectionString, this.currentUser);
            Roles roles = new Roles(this.connectionString, this.currentUser);
            Permissions permissions = new Permissions(this.connectionString, this.currentUser);
            ArticleTags articleTags = new ArticleTags(this.connectionString, this.currentUser);

            // The default of true adds the is-active and deleted parameters, and @messageViewId
            // identifies the row to update.
            DynamicParameters p = this.CreateDefaultInsertUpdateParameters(monitorView, correlationId);
            p.Add("@messageViewId", monitorView.MonitorViewId);

            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
            {
                //Selects
                var oldRoles = Base.MessageViews.SelectRoles(monitorView, roles, permissions);
                // Every snapshot is taken before any delete runs, because both the delete and the
                // insert phases compare the incoming view against this stored state.
                List<Alarm> oldAlarmsList = oldAlarms.SelectForMonitorView(monitorView.MonitorViewId.Value);
                List<DisplayField> oldDisplayFields =
                    displayFields.SelectForMessageView(monitorView.MonitorViewId.Value);
                List<MonitorAgent> oldMonitorAgents =
                    monitorAgents.SelectByMonitorViewId(monitorView.MonitorViewId.Value, true);
                List<ArticleTag> oldTags = articleTags.SelectByMessageViewId(monitorView.MonitorViewId.Value, true);

                //Delete
                articleTags.DeleteTagsInMessageView(monitorView.MonitorViewId.Value, monitorView.Tags, oldTags, correlationId);
                // Deletes run before the row update and before the inserts, so links that the new
                // state drops are gone before the new links are written.
                DeleteRolesAndPermissions(monitorView, oldRoles, roles, permissions, correlationId);
                this.DeleteAlarmsInMonitorView(monitorView, oldAlarmsList, correlationId);
                displayFields.WithoutTransaction_DeleteCustomizedColumnsInMessageView(monitorView.MonitorViewId.Value, monitorView.CustomizedColumns,
                    oldDisplayFields, correlationId);
                monitorAgents.WithoutTransaction_DeleteMonitorAgentsInMonitorView(monitorView.MonitorViewId.Value, monitorView.MonitorAgents, oldMonitorAgents, correlationId);

                // Resource, application and category links are compared by id here; removed links
                // are deleted now, and the ids that are new come back for the insert phase.
                this.DeleteResourcesInMessageViews(monitorView, correlationId,
                    out List<int> resourcesToInsert,
                    out List<int> applicationsToInsert,
                    out List<int> categoriesToInsert);

                //Update
                MonitorView m = QueryMultiSelect(p, "cnfg_MonitorViews_Update",
                        GetDataToFetchSingle(),
                        mv => mv.MonitorViewId.Value)
                    .SingleOrDefault();

                //Inserts
                InsertOrUpdateRolesAndPermissions(monitorView, oldRoles, roles, permissions, correlationId);
                // An alarm whose id is in the old snapshot is updated, and any other alarm is
                // inserted.
                this.InsertOrUpdateAlarmsInMonitorView(monitorView, oldAlarmsList, correlationId);
                displayFields.WithoutTransaction_InsertOrUpdateCustomizedColumnsInMessageView(monitorView.MonitorViewId.Value, monitorView.CustomizedColumns,
                    oldDisplayFields, correlationId);
                monitorAgents.WithoutTransaction_InsertOrUpdateMonitorAgentsInMonitorView(monitorView.MonitorViewId.Value, monitorView.MonitorAgents,
                    oldMonitorAgents, correlationId);
                // Only ids that are not linked yet are inserted, which avoids writing duplicate
                // link rows for links that stay unchanged.
                InsertCategoriesInMonitorView(categoriesToInsert, monitorView.MonitorViewId.Value, correlationId);
                InsertApplicationsInMonitorView(applicationsToInsert, monitorView.MonitorViewId.Value, correlationId);
                InsertResourcesInMonitorView(resourcesToInsert, monitorView.MonitorViewId.Value, correlationId);
                // Every entry in ExcludedResources is sent to the insert procedure; this method
                // never compares them with existing exclusions.
                InsertResourcesExcludedFromMonitorView(monitorView, correlationId);
                InsertIntegrationsInMessageView(monitorView.MonitorViewId.Value, monitorView.Integrations, correlationId);
                articleTags.InsertOrUpdateTagsInMessageView(monitorView.MonitorViewId.Value, monitorView.Tags, oldTags, correlationId);

                // Commits all deletes, the row update and the inserts together.
                transactionScope.Complete();
            }

            // The read happens after the scope is disposed, so it returns committed data on a
            // fresh connection.
            return this.SelectById(monitorView.MonitorViewId.Value);
        }

        /// <summary>
        /// Diffs the stored resource, application and category links against the incoming view by
        /// id. Removed links are deleted one call at a time, and the ids to add come back through
        /// the out lists. A null collection on the view leaves that kind of link untouched: nothing
        /// is deleted and the out list stays empty.
        /// </summary>
        private void DeleteResourcesInMessageViews(MonitorView monitorView, Guid correlationId,
            out List<int> resourcesToInsert,
            out List<int> applicationsToInsert,
            out List<int> categoriesToInsert)
        {
            // Builds the parameter name from idName, so each link kind reaches its own procedure
            // as @resourceId, @applicationId or @categoryId.
            void DoDelete(int id, string idName, string procedureName)
            {
                var pdr = new DynamicParameters();
                pdr.Add("@messageViewId", monitorView.MonitorViewId.Value);
                pdr.Add("@" + idName, id);
                pdr.Add("@domainUser", currentUser);
                pdr.Add("@correlationId", correlationId);
                Execute(pdr, procedureName);
            }

            Resources resources = new Resources(this.connectionString, this.currentUser);
            Applications applications = new Applications(this.connectionString, this.currentUser);
            Categories categories = new Categories(this.connectionString, this.currentUser);

            // The stored links are read before anything changes, so both directions of the diff
            // use the same baseline.
            IList<Resource> oldResources = resources.SelectByMessageViewId(monitorView.MonitorViewId.Value);
            IList<Application> oldApplications = applications.SelectAllByMessageViewId(monitorView.MonitorViewId.Value);
            IList<Category> oldCategories = categories.SelectAllByMessageViewId(monitorView.MonitorViewId.Value);

            // Empty defaults make sure every out parameter is assigned even when the matching
            // collection on the view is null.
            resourcesToInsert = new List<int>();
            applicationsToInsert = new List<int>();
            categoriesToInsert = new List<int>();

            if (monitorView.Resources != null)
            {
                // For example, stored resources {1,2,3} and incoming {2,4} give resourcesToInsert
                // [4], and the loop below deletes the links for 1 and 3.
                resourcesToInsert = monitorView.Resources.Except(oldResources, new Resource_Id_Comparer()).Select(r => r.GetItemId().Value).ToList();

                foreach (var r in oldResources.Except(monitorView.Resources, new Resource_Id_Comparer()))
                {
                    int id = r.GetItemId().Value;
                    DoDelete(id, "resourceId", "cnfg_ResourcesInMessageViews_DeleteByResourceIdAndMessageViewId");
                }
            }
            if (monitorView.Applications != null)
            {
                applicationsToInsert = monitorView.Applications.Except(oldApplications, new Application_Id_Comparer()).Select(r => r.GetItemId().Value).ToList();

                foreach (var r in oldApplications.Except(monitorView.Applications, new Application_Id_Comparer()))
                {
                    int id = r.GetItemId().Value;
                    DoDelete(id, "applicationId", "cnfg_ApplicationsInMessageViews_DeleteByApplicationIdAndMessageViewId");
                }
            }
            if (monitorView.Categories != null)
            {
                categoriesToInsert = monitorView.Categories.Except(oldCategories, new Category_Id_Comparer()).Select(r => r.GetItemId().Value).ToList();

                foreach (var r in oldCategories.Except(monitorView.Categories, new Category_Id_Comparer()))
                {
                    int id = r.GetItemId().Value;
                    DoDelete(id, "categoryId", "cnfg_CategoriesInMessageViews_DeleteByCategoryIdAndMessageViewId");
                }
            }
        }

        public void Delete(MonitorView monitorView, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@monitorViewId", monitorView.MonitorViewId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_MonitorViews_Delete");
        }

        /// <summary>
        /// Mirrors Delete with the same three parameters, but calls the restore procedure.
        /// </summary>
        public void Restore(MonitorView monitorView, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@monitorViewId", monitorView.MonitorViewId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_MonitorViews_Restore");
        }

        /// <summary>
        /// Light, paged read limited to the given roles. Status codes go as an integer table, while
        /// role and integration ids go as id tables.
        /// </summary>
        public IEnumerable<MonitorView> SelectLightByRoles(List<int> roleIds,
            int numberOfItems, int page, string filter = "", List<int> statusCodes = null, List<int> integrationIds = null, string orderBy = null,
            List<int> tagIds = null)
        {
            var p = new DynamicParameters();
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            p.AddIdTable(roleIds, "roleIds");
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter);
            }
            p.AddIntTable(statusCodes, "statusCodes");
            p.AddIdTable(integrationIds, "integrationIds");
            if (!string.IsNullOrEmpty(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }
            p.AddIntTable(tagIds, "tagIds");

            return QueryLight<MonitorView>(p, "cnfg_MonitorViews_SelectLightByRoles");
        }

        /// <summary>
        /// Only the first alarm on the view is written; First throws when Alarms is empty. The call
        /// sends only the alarm's specific options.
        /// </summary>
        public void UpdateAlarmPlugin(MonitorView monitorView, Guid correlationId)
        {
            Alarm alarm = monitorView.Alarms.First();

            var p = new DynamicParameters();
            p.Add("@alarmId", alarm.AlarmId.Value);
            p.Add("@messageViewId", monitorView.MonitorViewId.Value);
            p.Add("@specificOptions", alarm.SpecificOptions);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);
            Execute(p, "cnfg_AlarmsInMessageViews_UpdatePlugin");
        }

        /// <summary>
        /// AlarmId.Value throws when the alarm has no id; the matching views come back through
        /// QueryLight.
        /// </summary>
        public List<MonitorView> SelectLightByAlarm(Alarm alarm)
        {
            var p = new DynamicParameters();
            p.Add("@alarmId", alarm.AlarmId.Value);

            return QueryLight<MonitorView>(p, "cnfg_MonitorViews_SelectLigthByAlarmId").ToList();
        }

        /// <summary>
        /// ResourceId.Value throws when the resource has no id.
        /// </summary>
        public List<MonitorView> SelectLightByResource(Resource resource)
        {
            var p = new DynamicParameters();
            p.Add("@resourceId", resource.ResourceId.Value);

            return QueryLight<MonitorView>(p, "cnfg_MonitorViews_SelectLigthByResourceId").ToList();
        }

        public int CountByRoles(List<int> roleIds, string filter = "",
             List<int> statusCodes = null, List<int> integrationIds = null, List<int> tagIds = null)
        {
            DynamicParameters p = new DynamicParameters();
            p.AddIdTable(roleIds, "roleIds");
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter);
            }
            p.AddIntTable(statusCodes, "statusCodes");
            p.AddIdTable(integrationIds, "integrationIds");
            p.AddIntTable(tagIds, "tagIds");
            return Count(p, "cnfg_MonitorViews_CountByRoles");
        }

        /// <summary>
        /// The requested view ids go as one id table named monitorViewIds, so a single call returns
        /// every matching light view.
        /// </summary>
        public List<MonitorView> GetAllLightByIds(List<int> monitorViewIds)
        {
            var p = new DynamicParameters();
            p.AddIdTable(monitorViewIds, "monitorViewIds");

            return QueryLight<MonitorView>(p, "cnfg_MonitorViews_SelectAllLightByIds").ToList();
        }

        /// <summary>
        /// Many views can match one resource, so the reader list for many views is used, with each
        /// child row tagged by its view id and grouped by MonitorViewId.
        /// </summary>
        public List<MonitorView> SelectByResource(int resourceId)
        {
            var p = new DynamicParameters();
            p.Add("@resourceId", resourceId);

            return QueryMultiSelect(p, "cnfg_MonitorViews_SelectByResource",
                    GetDataToFetch(), mv => mv.MonitorViewId.Value)
                .ToList();
        }

        /// <summary>
        /// Groups the rows returned for the given resources into a map from resource id to view
        /// ids. Dapper splits each row at the MessageViewId column into two ints, and the callback
        /// files them. For example, rows (5,10), (5,11) and (7,10) give {5:[10,11], 7:[10]}.
        /// Resources with no rows have no key in the map.
        /// </summary>
        public Dictionary<int, List<int>> SelectMonitorViewIdsByResources(List<int> resourceIds)
        {
            var p = new DynamicParameters();
            p.AddIdTable(resourceIds, "resourceIds");

            Dictionary<int, List<int>> result = new Dictionary<int, List<int>>();
            using (var sqlConnection = GetSqlConnection())
            {
                sqlConnection.Query<int, int, int>(
                    "cnfg_MonitorViewIds_SelectByResources",
                    (resourceId, monitorViewId) =>
                    {
                        if (result.ContainsKey(resourceId))
                        {
                            result[resourceId].Add(monitorViewId);
                        }
                        else
                        {
                            result[resourceId] = new List<int>() { monitorViewId };
                        }
                        // The mapped values are thrown away; the dictionary filled by the callback
                        // is the result.
                        return 1;
                    }, p, splitOn: "MessageViewId", commandType: CommandType.StoredProcedure);
            }
            return result;
        }

        /// <summary>
        /// Removes one resource link directly. Unlike the delete inside Update, no correlation id
        /// is sent.
        /// </summary>
        public void DeleteResource(int messageViewId, int resourceId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@resourceId", resourceId);
            p.Add("@messageViewId", messageViewId);
            p.Add("@domainUser", currentUser);
            Execute(p, "cnfg_ResourcesInMessageViews_DeleteByResourceIdAndMessageViewId");
        }

        /// <summary>
        /// Writes one exclusion for a resource in a view. The exclusion end time is sent as
        /// DateTime2 when it is present, and as null otherwise.
        /// </summary>
        public void ExcludeResource(int messageViewId, ResourceExcluded resourceToExclude)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@resourceId", resourceToExclude.ResourceId);
            p.Add("@messageViewId", messageViewId);
            p.Add("@excludeNote", resourceToExclude.ExcludeNote);
            if (resourceToExclude.ExcludeUntilDateTime.HasValue)
            {
                p.Add("@excludeUntilDateTime", resourceToExclude.ExcludeUntilDateTime, DbType.DateTime2);
            }
            else
            {
                p.Add("@excludeUntilDateTime", null);
            }
            p.Add("@domainUser", currentUser);
            Execute(p, "cnfg_ResourcesExcludedFromMessageViews_Insert");
        }

        /// <summary>
        /// Converts each status enum to its int value so the pairs fit an int-to-int key-value
        /// table parameter named monitorIdStatuses.
        /// </summary>
        public void AddStatusHistory(IEnumerable<KeyValuePair<int, MonitorStatusCode>> monitorViewIdsStatuses)
        {
            var p = new DynamicParameters();
            p.AddIntKeyValuePairTable(monitorViewIdsStatuses.Select(kv => new KeyValuePair<int, int>(kv.Key, (int)kv.Value)).ToList(), "monitorIdStatuses");

            Execute(p, "cnfg_MonitorViews_StatusHistory_Insert");
        }

        /// <summary>
        /// Reads four result sets in a fixed order: the views, the history entries inside the
        /// range, the last entry before the range, and the first entry after it. Entries are
        /// grouped per view, so a view with no history rows in any of the last three sets does not
        /// appear in the result.
        /// </summary>
        public List<MonitorViewStatusHistoryInTimeSpan> SelectStatusHistoryBetweenTimes(List<int> roleIds, DateTime? from = null, DateTime? to = null, int? monitorViewId = null)
        {
            var p = new DynamicParameters();
            // Null bounds and a null view id are still sent, as database nulls.
            p.Add("@monitorViewId", monitorViewId);
            p.Add("@from", from);
            p.Add("@to", to);
            p.AddIdTable(roleIds, "roleIds");

            var result = new Dictionary<int, MonitorViewStatusHistoryInTimeSpan>();
            Dictionary<int?, MonitorView> monitorViews;
            using (var sqlConnection = GetSqlConnection())
            using (var multi = sqlConnection.QueryMultiple("cnfg_MonitorViews_StatusHistory_SelectBetweenTimes", p, commandType: CommandType.StoredProcedure))
            {
                // ToDictionary throws if the first result set holds the same view id twice.
                monitorViews = multi.Read<MonitorView>(true).ToDictionary(mv => mv.MonitorViewId);

                // Creates a view's entry the first time any of its history rows appears. The view
                // is looked up in the first result set, so a history row for a view that is not
                // there throws KeyNotFoundException.
                MonitorViewStatusHistoryInTimeSpan GetEntryOrCreateOneAndPopulateMonitorView(MonitorViewStatusHistory e)
                {
                    if (!result.ContainsKey(e.MonitorViewId))
                    {
                        result[e.MonitorViewId] = new MonitorViewStatusHistoryInTimeSpan()
                        {
                            MonitorView = monitorViews[e.MonitorViewId],
                            List = new List<MonitorViewStatusHistory>()
                        };
                    }
                    return result[e.MonitorViewId];
                }

                //This is the order in the query
                multi.Read<MonitorViewStatusHistory>(true).ToList().ForEach(e =>
                {//From the previous elements, inside the range
                    // Entries inside the range are appended in the order the procedure returns
                    // them.
                    GetEntryOrCreateOneAndPopulateMonitorView(e).List.Add(e);
                });
                multi.Read<MonitorViewStatusHistory>(true).ToList().ForEach(e =>
                {//The last one before the range
                    // If more than one row comes back for a view, the last one read becomes
                    // Previous.
                    GetEntryOrCreateOneAndPopulateMonitorView(e).Previous = e;
                });
                multi.Read<MonitorViewStatusHistory>(true).ToList().ForEach(e =>
                {//The first one after the range
                    // Likewise, the last row read for a view becomes Next.
                    GetEntryOrCreateOneAndPopulateMonitorView(e).Next = e;
                });

                // Returns while the reader and connection are still open; every result set has
                // already been buffered into lists.
                return result.Values.ToList();
            }
        }

        public List<MonitorViewStatusHistory> SelectAllLatestHistory(List<int> roleIds)
        {
            var p = new DynamicParameters();
            p.AddIdTable(roleIds, "roleIds");

            // Only roles are sent; which entry counts as latest is decided by the procedure.
            return QueryLight<MonitorViewStatusHistory>(p, "cnfg_MonitorViews_StatusHistory_SelectAllLatest");
        }

        public void CleanupStatusHistory(Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@correlationId", correlationId);

            // Only the correlation id is sent; what gets removed is decided by the procedure.
            Execute(p, "cnfg_MonitorViews_StatusHistory_Cleanup");
        }

        /// <summary>
        /// Reads one grid of rows, each holding a view id, the alarm columns, and the last-sent
        /// time and status. The split columns are AlarmId, LastSent and LastSentStatusCode. Each
        /// alarm is added to its view, which must already be in mvD and have a non-null Alarms
        /// list.
        /// </summary>
        private void AlarmReader(
            QueryMultiSelectData<MonitorView> tpl,
            Dictionary<int, MonitorView> mvD,
            SqlMapper.GridReader g)
        {
            g.Read<int, Alarm, DateTime?, int?, int>((mvId, a, lastSent, lastSentStatusCode) =>
            {
                var mv = mvD[mvId];
                // Recurrence is created only when a last-sent time exists. In that case the status
                // code is cast from its int value, and .Value throws if the status column is null.
                if (lastSent.HasValue)
                {
                    a.Recurrence = new AlarmRecurrence()
                    {
                        LastSent = lastSent.Value,
                        LastSentStatusCode = (MonitorStatusCode)lastSentStatusCode.Value
                    };
                }
                mv.Alarms.Add(a);
                return 1;
            }, $"{nameof(Alarm.AlarmId)},{nameof(AlarmRecurrence.LastSent)},{nameof(AlarmRecurrence.LastSentStatusCode)}",
            true).ToList();
        }

        /// <summary>
        /// Each row carries a view id, then the resource, agent, application and category column
        /// groups, split at their id columns. Every row adds a new Resource instance to its view's
        /// Resources list, which must not be null.
        /// </summary>
        private void ResourceReader(
            QueryMultiSelectData<MonitorView> tpl,
            Dictionary<int, MonitorView> mvD,
            SqlMapper.GridReader g)
        {
            g.Read<int, Resource, MonitorAgent, Application, Category, int>((mvId, r, a, ap, c) => //This will result in many Resources with the same ResourceId, for different agents, because of the left join
            {
                var mv = mvD[mvId];
                r.MonitorAgent = a;
                r.Application = ap;
                r.Category = c;
                mv.Resources.Add(r);
                return 1;
            }, $"{nameof(Resource.ResourceId)},{nameof(MonitorAgent.MonitorAgentId)},{nameof(Application.ApplicationId)},{nameof(Category.CategoryId)}",
            true).ToList();
        }

        /// <summary>
        /// Unlike ResourceReader, the rows have no view-id column, so the first split is at
        /// MonitorAgentId. mvD.Single() throws unless the dictionary holds exactly one view.
        /// </summary>
        private void ResourceReader_Single(
            QueryMultiSelectData<MonitorView> tpl,
            Dictionary<int, MonitorView> mvD,
            SqlMapper.GridReader g)
        {
            g.Read<Resource, MonitorAgent, Application, Category, int>((r, a, ap, c) => //This will result in many Resources with the same ResourceId, for different agents, because of the left join
            {
                var mv = mvD.Single().Value;
                r.MonitorAgent = a;
                r.Application = ap;
                r.Category = c;
                mv.Resources.Add(r);
                return 1;
            }, $"{nameof(MonitorAgent.MonitorAgentId)},{nameof(Application.ApplicationId)},{nameof(Category.CategoryId)}",
            true).ToList();
        }

        /// <summary>
        /// Each row holds a role id and a user. The user is added to the matching role in every
        /// view that has that role, so one User instance can be shared across views. Roles that are
        /// absent on a view are skipped, and a null Users list is created on first use.
        /// </summary>
        private void UserReader(
            QueryMultiSelectData<MonitorView> tpl,
            Dictionary<int, MonitorView> mvD,
            SqlMapper.GridReader g)
        {
            // The roles must already be on the views when this grid is read, and every view must
            // have a non-null Roles list.
            g.Read<int, User, int>((roleId, u) =>
            {
                foreach (var mv in mvD)
                {
                    Role r = mv.Value.Roles.FirstOrDefault(rr => rr.RoleId == roleId);
                    if (r != null)
                    {
                        if (r.Users == null)
                        {
                            r.Users = new List<User>();
                        }
                        r.Users.Add(u);
                    }
                }

                return 1;
            }, nameof(User.UserId), true).ToList();

        }

        /// <summary>
        /// Builds the reader list once and then returns the same instance on later calls. The
        /// delegates are given in the same order as the type arguments MonitorAgent, Alarm,
        /// Resource, Role and User. UserReader sits after the Role entry because it looks up roles
        /// that are already on each view.
        /// </summary>
        private List<QueryMultiSelectData<MonitorView>> GetDataToFetch()
        {
            if (_dataToFetch != null)
            {
                return _dataToFetch;
            }

            _dataToFetch =
                MakeReadMethods<MonitorView, MonitorAgent, Alarm, Resource, Role, User>(
                    null,
                    AlarmReader,
                    ResourceReader,
                    null,
                    UserReader
                );

            // Tags are added last, as their own entry bound to the Tags property.
            _dataToFetch.Add(MakeReadMethod<MonitorView, ArticleTag>(
                readMethod: null,
                propertyName: nameof(MonitorView.Tags)));

            return _dataToFetch;
        }

        /// <summary>
        /// Single-view counterpart of GetDataToFetch. Agents, alarms, roles and tags use the
        /// generic list readers for one view, and resources use ResourceReader_Single, because
        /// these rows carry no view id.
        /// </summary>
        private List<QueryMultiSelectData<MonitorView>> GetDataToFetchSingle()
        {
            if (_dataToFetch_Single != null)
            {
                return _dataToFetch_Single;
            }

            _dataToFetch_Single =
                MakeReadMethods<MonitorView, MonitorAgent, Alarm, Resource, Role, User>(
                    DefaultReadMethod_List_Single<MonitorView, MonitorAgent>,
                    DefaultReadMethod_List_Single<MonitorView, Alarm>,
                    ResourceReader_Single,
                    DefaultReadMethod_List_Single<MonitorView, Role>,
                    UserReader
                );

            _dataToFetch_Single.Add(MakeReadMethod<MonitorView, ArticleTag>(
                readMethod: DefaultReadMethod_List_Single<MonitorView, ArticleTag>,
                propertyName: nameof(MonitorView.Tags)));

            return _dataToFetch_Single;
        }

        /// <summary>
        /// Deletes the link for every stored alarm whose id is missing from the incoming view.
        /// Except needs monitorView.Alarms to be non-null. For example, stored {1,2} and incoming
        /// {2,3} delete only alarm 1.
        /// </summary>
        private void DeleteAlarmsInMonitorView(MonitorView monitorView, List<Alarm> oldAlarms, Guid correlationId)
        {
            var alarmsToRemove = oldAlarms.Except(monitorView.Alarms, new Alarm_Id_Comparer()).ToList();
            foreach (var a in alarmsToRemove)
            {
                var p = new DynamicParameters();
                p.Add("@alarmId", a.AlarmId.Value);
                p.Add("@messageViewId", monitorView.MonitorViewId.Value);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_AlarmsInMessageViews_Delete");
            }
        }

        /// <summary>
        /// Turns the joined rows from a procedure into view graphs with a ten-way Dapper multi-map.
        /// Rows must arrive grouped by view id; if a view's rows are not consecutive, the view
        /// shows up more than once in the list. Only the monitorViews list that the callback fills
        /// is returned.
        /// </summary>
        private IEnumerable<MonitorView> Query(DynamicParameters p, string procedureName)
        {
            MonitorView current = null;
            Role currentRole = null;
            Resource currentResource = null;
            List<MonitorView> monitorViews = new List<MonitorView>();
            using (var sqlConnection = GetSqlConnection())
            {
                sqlConnection.Query<MonitorView, MonitorAgent, Alarm, Resource, MonitorAgent, Application, Category, Role, User, ArticleTag, MonitorView>(
                    procedureName,
                    (mv, s, a, re, so, ap, ca, r, u, at) =>
                    {
                        // A new view id starts a fresh object with empty child lists and resets
                        // the current role and resource, so child rows never attach to the
                        // previous view.
                        if (current == null || current.MonitorViewId != mv.MonitorViewId)
                        {
                            current = mv;
                            current.Alarms = new List<Alarm>();
                            current.Resources = new List<Resource>();
                            current.Roles = new List<Role>();
                            current.MonitorAgents = new List<MonitorAgent>();
                            current.Tags = new List<ArticleTag>();
                            monitorViews.Add(current);

                            currentRole = null;
                            currentResource = null;
                        }

                        // The joins repeat each agent across many rows, so agents are deduplicated
                        // by id; alarms below follow the same rule.
                        if (s != null)
                        {
                            if (!current.MonitorAgents.Any(source => source.MonitorAgentId == s.MonitorAgentId))
                            {
                                current.MonitorAgents.Add(s);
                            }
                        }
                        if (a != null)
                        {
                            if (!current.Alarms.Any(c => c.AlarmId == a.AlarmId))
                            {
                                current.Alarms.Add(a);
                            }
                        }
                        // currentResource moves to the resource of each row, so repeated rows for
                        // the same resource keep filling the first instance.
                        if (re != null)
                        {
                            // For example, rows with resource 7 and agents A and B keep one
                            // resource 7, and only A is kept as its agent, because the slots below
                            // are filled only while still empty.
                            if (!current.Resources.Any(c => c.ResourceId == re.ResourceId))
                            {
                                currentResource = re;
                                current.Resources.Add(re);
                            }
                            else
                            {
                                currentResource = current.Resources.First(c => c.ResourceId == re.ResourceId);
                            }
                        }
                        // The agent, application and category slots fill currentResource, so any
                        // row that has one of them must also carry a resource in that row or an
                        // earlier row for the same view; otherwise currentResource is null and
                        // this throws.
                        if (so != null)
                        {
                            if (currentResource.MonitorAgent == null)
                            {
                                currentResource.MonitorAgent = so;
                            }
                        }
                        if (ap != null)
                        {
                            if (currentResource.Application == null)
                            {
                                currentResource.Application = ap;
                            }
                        }
                        if (ca != null)
                        {
                            if (currentResource.Category == null)
                            {
                                currentResource.Category = ca;
                            }
                        }
                        if (r != null)
                        {
                            // Users are attached to the role most recently seen, so user
                            // rows must follow their role within the view.
                            if (!current.Roles.Any(c => c.RoleId == r.RoleId))
                            {
                                currentRole = r;
                                // Each role's Users collection is replaced with an empty one when
                                // the role is first seen, so only user rows that come after it are
                                // collected.
                                currentRole.Users = new System.Collections.ObjectModel.Collection<User>();
                                current.Roles.Add(r);
                            }
                            else
                            {
                                currentRole = current.Roles.First(c => c.RoleId == r.RoleId);
                            }
                        }
                        if (u != null)
                        {
                            // Duplicate user rows for the same role are skipped by UserId.
                            if (currentRole.Users.All(u1 => u1.UserId != u.UserId))
                            {
                                currentRole.Users.Add(u);
                            }
                        }
                        if (at != null)
                        {
                            // Tags are deduplicated by ArticleTagId, because the joins repeat them
                            // across rows.
                            if (!current.Tags.Any(v => v.ArticleTagId == at.ArticleTagId))
                            {
                                current.Tags.Add(at);
                            }
                        }
                        // The value the callback returns is ignored; the result is the
                        // monitorViews list filled above.
                        return current;
                    }, p,
                    splitOn: $"{nameof(MonitorAgent.MonitorAgentId)},{nameof(Alarm.AlarmId)},{nameof(Resource.ResourceId)},{nameof(MonitorAgent.MonitorAgentId)},{nameof(Application.ApplicationId)},{nameof(Category.CategoryId)},{nameof(Role.RoleId)},{nameof(User.UserId)},{nameof(ArticleTag.ArticleTagId)}",
                    commandType: CommandType.StoredProcedure
                );

            }
            return monitorViews;
        }

        /// <summary>
        /// Writes each alarm on the view with its options, stylesheet, recurrence intervals and
        /// trigger type. The update procedure is chosen when the alarm id is in oldAlarms, and the
        /// insert procedure otherwise. A null or empty Alarms list returns early, and removals are
        /// handled only by DeleteAlarmsInMonitorView.
        /// </summary>
        private void InsertOrUpdateAlarmsInMonitorView(MonitorView monitorView, List<Alarm> oldAlarms, Guid correlationId)
        {
            if (monitorView.Alarms == null || monitorView.Alarms.Count == 0)
            {
                return;
            }
            if (oldAlarms == null)
            {
                oldAlarms = new List<Alarm>();
            }

            foreach (Alarm a in monitorView.Alarms)
            {
                var p = new DynamicParameters();
                p.Add("@alarmId", a.AlarmId);
                p.Add("@messageViewId", monitorView.MonitorViewId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);
                p.Add("@Specificoptions", a.SpecificOptions);
                // No stylesheet is sent as null. Otherwise StylesheetId.Value throws if the
                // stylesheet has no id.
                if (a.SpecificStylesheet != null)
                {
                    p.Add("@SpecificstylesheetId", a.SpecificStylesheet.StylesheetId.Value);
                }
                else
                {
                    p.Add("@SpecificstylesheetId", null);
                }

                // Recurrence is stored only when the flag is set and a Recurrence object exists. A
                // true flag with a null Recurrence is saved as false, with all interval ids null.
                if (a.AllowRecurrence && a.Recurrence != null)
                {
                    p.Add("@allowRecurrence", true);
                    if (a.Recurrence.OkTimeInterval != null)
                    {
                        p.Add("@okTimeIntervalId", a.Recurrence.OkTimeInterval.TimeIntervalId);
                    }
                    else
                    {
                        p.Add("@okTimeIntervalId", null);
                    }
                    if (a.Recurrence.WarningTimeInterval != null)
                    {
                        p.Add("@warningTimeIntervalId", a.Recurrence.WarningTimeInterval.TimeIntervalId);
                    }
                    else
                    {
                        p.Add("@warningTimeIntervalId", null);
                    }
                    if (a.Recurrence.ErrorTimeInterval != null)
                    {
                        p.Add("@errorTimeIntervalId", a.Recurrence.ErrorTimeInterval.TimeIntervalId);
                    }
                    else
                    {
                        p.Add("@errorTimeIntervalId", null);
                    }
                    if (a.Recurrence.UnavailableTimeInterval != null)
                    {
                        p.Add("@unavailableTimeIntervalId", a.Recurrence.UnavailableTimeInterval.TimeIntervalId);
                    }
                    else
                    {
                        p.Add("@unavailableTimeIntervalId", null);
                    }
                    if (a.Recurrence.ConnectionErrorTimeInterval != null)
                    {
                        p.Add("@connectionErrorTimeIntervalId", a.Recurrence.ConnectionErrorTimeInterval.TimeIntervalId);
                    }
                    else
                    {
                        p.Add("@connectionErrorTimeIntervalId", null);
                    }
                }
                else
                {
                    p.Add("@allowRecurrence", false);
                    p.Add("@okTimeIntervalId", null);
                    p.Add("@warningTimeIntervalId", null);
                    p.Add("@errorTimeIntervalId", null);
                    p.Add("@unavailableTimeIntervalId", null);
                    p.Add("@connectionErrorTimeIntervalId", null);
                }

                // The trigger type enum is sent as its Int32 value.
                p.Add("@alarmTriggerType", a.AlarmTriggerType, DbType.Int32);

                // For example, old alarms {4} and incoming {4,9} update alarm 4 and insert alarm
                // 9.
                if (oldAlarms.Contains(a, new Alarm_Id_Comparer()))
                {
                    Execute(p, "cnfg_AlarmsInMessageViews_Update");
                }
                else
                {
                    Execute(p, "cnfg_AlarmsInMessageViews_Insert");
                }
            }
        }

        /// <summary>
        /// Makes one insert call per resource id; a null or empty list makes none.
        /// </summary>
        private void InsertResourcesInMonitorView(List<int> resourceIds, int monitorViewId, Guid correlationId)
        {
            if (resourceIds == null || resourceIds.Count == 0)
            {
                return;
            }

            foreach (int resourceId in resourceIds)
            {
                var p = new DynamicParameters();
                p.Add("@resourceId", resourceId);
                p.Add("@messageViewId", monitorViewId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_ResourcesInMessageViews_Insert");
            }
        }

        /// <summary>
        /// Inserts one exclusion row for each entry on the view. The end time is sent as DateTime2
        /// when it is set, and as null otherwise.
        /// </summary>
        private void InsertResourcesExcludedFromMonitorView(MonitorView monitorView, Guid correlationId)
        {
            if (monitorView.ExcludedResources == null || monitorView.ExcludedResources.Count == 0)
            {
                return;
            }

            foreach (ResourceExcluded resourceToExclude in monitorView.ExcludedResources)
            {
                var p = new DynamicParameters();
                p.Add("@resourceId", resourceToExclude.ResourceId);
                p.Add("@messageViewId", monitorView.MonitorViewId);
                p.Add("@excludeNote", resourceToExclude.ExcludeNote);
                p.Add("@correlationId", correlationId);
                if (resourceToExclude.ExcludeUntilDateTime.HasValue)
                {
                    p.Add("@excludeUntilDateTime", resourceToExclude.ExcludeUntilDateTime, DbType.DateTime2);
                }
                else
                {
                    p.Add("@excludeUntilDateTime", null);
                }
                p.Add("@domainUser", currentUser);

                Execute(p, "cnfg_ResourcesExcludedFromMessageViews_Insert");
            }
        }

        /// <summary>
        /// Makes one insert call per category id; a null or empty list makes none.
        /// </summary>
        private void InsertCategoriesInMonitorView(List<int> categoryIds, int monitorViewId, Guid correlationId)
        {
            if (categoryIds == null || categoryIds.Count == 0)
            {
                return;
            }
            foreach (int categoryId in categoryIds)
            {
                DynamicParameters p = new DynamicParameters();

                p.Add("@categoryId", categoryId);
                p.Add("@messageViewId", monitorViewId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_CategoriesInMessageViews_Insert");
            }
        }

        /// <summary>
        /// Makes one insert call per application id; a null or empty list makes none.
        /// </summary>
        private void InsertApplicationsInMonitorView(List<int> applicationIds, int monitorViewId, Guid correlationId)
        {
            if (applicationIds == null || applicationIds.Count == 0)
            {
                return;
            }
            foreach (int applicationId in applicationIds)
            {
                DynamicParameters p = new DynamicParameters();

                p.Add("@applicationId", applicationId);
                p.Add("@messageViewId", monitorViewId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_ApplicationsInMessageViews_Insert");
            }
        }

        /// <summary>
        /// Adds the customized-column settings to the base parameters that insert and update share.
        /// The mode is sent as a byte.
        /// </summary>
        private DynamicParameters CreateDefaultInsertUpdateParameters(MonitorView monitorView, Guid correlationId, bool includeIsActiveAndDeleted = true)
        {
            DynamicParameters p = GetDefaultInsertUpdateParameters(monitorView, correlationId, includeIsActiveAndDeleted);

            p.Add("@showCustomizedColumns", (byte)monitorView.ShowCustomizedColumns);
            // A display-field configuration id is sent only in the on-configuration mode, and that
            // mode needs CustomizedColumnsDisplayFieldConfiguration to be non-null. Every other
            // mode sends null.
            if (monitorView.ShowCustomizedColumns == CustomizedColumsConfigurationType.ShowCustomizedColumsOnDisplayFieldConfiguration)
            {
                p.Add("@customizedColumnsOnDisplayFieldConfigurationId", monitorView.CustomizedColumnsDisplayFieldConfiguration.DisplayFieldConfigurationId);
            }
            else
            {
                p.Add("@customizedColumnsOnDisplayFieldConfigurationId", null);
            }

            return p;
        }

        /// <summary>
        /// Runs a status procedure and maps each row by column name onto a flat MonitorStatus.
        /// </summary>
        private List<MonitorStatus> QueryStatus(DynamicParameters p, string pn)
        {
            using (var sqlConnection = GetSqlConnection())
            {
                return sqlConnection.Query<MonitorStatus>(pn, p, commandType: CommandType.StoredProcedure).ToList();
            }
        }
    }
}
