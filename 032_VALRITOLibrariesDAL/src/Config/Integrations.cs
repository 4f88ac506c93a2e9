/*
 * Reads and writes integration rows in SQL Server with Dapper, mostly through stored procedures.
 * Select and Count build their own SQL: CreateWhere turns filter objects into an AND-joined WHERE
 * clause and GetOrderByClause rebuilds the sort text as bracketed columns. Richer reads pass a
 * cached list of grid readers from GetDataToFetch to the inherited QueryMultiSelect, and those
 * readers attach systems, transport contracts, message types, endpoints and view tags to objects
 * loaded earlier. The private Query method instead folds one flat joined result set into nested
 * objects. Insert and Update run in a TransactionScope, write the row and its diffed links, then
 * re-read it with SelectById.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dapper;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Queries;
using VALRITO.Libraries.Model.Queries.Interfaces;
using VALRITO.Libraries.Model.Config.Interfaces;
using System.Transactions;
using System.Data;
using VALRITO.Libraries.Model.Config.Comparers;
using VALRITO.Libraries.DAL.Log.Helpers;
using static VALRITO.Libraries.DAL.Base.DataAccess;
using Microsoft.Data.SqlClient;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.DAL.TableTypes;

namespace VALRITO.Libraries.DAL.Config
{
    /// <summary>
    /// Each instance carries a connection string and current user through the base class; the
    /// helper repositories created in Insert and Update get the same pair.
    /// </summary>
    public class Integrations : VALRITO.Libraries.DAL.Base.DataAccess
    {
        /// <summary>
        /// Fetch plan for plain reads: the first five entries of the full plan, built lazily by
        /// GetDataToFetch and holding the same entry objects as the other two lists.
        /// </summary>
        private List<QueryMultiSelectData<Integration>> _dataToFetch;

        /// <summary>
        /// Full fetch plan, including the monitor view, log view and article tag reads; built on
        /// the first GetDataToFetch call and reused for the life of the instance.
        /// </summary>
        private List<QueryMultiSelectData<Integration>> _dataToFetch_WithMonitorAndLogViews;

        /// <summary>
        /// The same first five entries as the plain plan plus one custom meta data read; SelectAll
        /// is the only caller here that asks for it.
        /// </summary>
        private List<QueryMultiSelectData<Integration>> _dataToFetch_WithCustomMetaData;

        public Integrations(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }
        /// <summary>
        /// Returns one page of integrations from SQL built in code: rows are numbered in a CTE by
        /// the rebuilt sort order, and only those inside the page window are returned, so a page
        /// past the end yields an empty list.
        /// </summary>
        public List<Integration> Select(ItemSelect select, List<IQueryWhere> queryWhere, OrderedPagedResult limitResult)
        {
            string selectSql = "I.[IntegrationId],I.[Name],I.[Description],I.[WebSite],I.[IsActive],I.[IsDeleted],I.[CreatedBy],I.[Created],I.[ChangedBy],I.[Changed],I.[Timestamp]";
            // Page is 1-based: with NumberOfItems 20 and Page 3, start = 20*2+1 = 41 and end =
            // 40+20 = 60, so rows 41 to 60 come back. Page 0, a negative page or a size of zero or
            // less gives a window no RowNumber falls in.
            int start = (limitResult.NumberOfItems * (limitResult.Page - 1)) + 1;
            int end = (start - 1) + limitResult.NumberOfItems;

            DynamicParameters p = new DynamicParameters();
            StringBuilder sql = new StringBuilder();
            // The sort text goes through GetOrderByClause rather than straight into the SQL, so
            // only bracketed column references with an optional ASC or DESC reach the ROW_NUMBER
            // window.
            sql.AppendLine(";WITH [PagedResult] AS (SELECT I.*, ROW_NUMBER() OVER (ORDER BY " + GetOrderByClause(limitResult.OrderBy) +  ") AS [RowNumber]");
            sql.AppendLine("FROM [Integrations] I");
            // The WHERE sits inside the CTE so numbering covers only rows that pass the filters;
            // values it binds go into the same parameter bag as @start and @end.
            CreateWhere(sql, p, queryWhere);
            sql.AppendLine(") SELECT");
            // The outer select names fixed columns, which keeps the helper RowNumber column out of
            // the mapped Integration objects.
            sql.AppendLine(selectSql);
            sql.AppendLine("FROM [PagedResult] I WHERE [RowNumber] BETWEEN @start AND @end");
            // Ordering by RowNumber returns the page in the same order the window function
            // numbered it.
            sql.AppendLine("ORDER BY [RowNumber]");
            p.Add("@start", start);
            p.Add("@end", end);

            try
            {
                string rawSql = sql.ToString();
                return RawQuery_Select(rawSql, p);                
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the WHERE clause shared by Select and Count. Filters are grouped by their exact
        /// runtime type, so a subclass of a known filter type forms its own group and is not
        /// matched. All collected conditions are joined with AND; with none, nothing is appended. A
        /// null list makes GroupBy throw ArgumentNullException.
        /// </summary>
        private static void CreateWhere(StringBuilder sql, DynamicParameters p, List<IQueryWhere> queryWhere)
        {
            List<string> filterIntegrationSql = new List<string>();
            // Deleted rows are left out unless an IncludeDeletedWhere sets this; with several of
            // them, the last one read wins.
            bool includeDeleted = false;
            // Shared across all property groups so each property value gets its own parameter
            // name, e.g. @filterIntegrationProperty0, then @filterIntegrationProperty1.
            int propertyParameterIndex = 0;
            var queryWhereGroups = queryWhere.GroupBy(qw => qw.GetType());
            foreach (var queryWhereGroup in queryWhereGroups)
            {
                foreach (var q in queryWhereGroup)
                {
                    if (queryWhereGroup.Key == typeof(IncludeDeletedWhere))
                    {
                        includeDeleted = ((IncludeDeletedWhere)q).Value;
                    }
                    else if (queryWhereGroup.Key == typeof(ItemWhere))
                    {
                        ItemWhere iw = (ItemWhere)q;
                        // A Service-typed item filters on the SystemId column, and its id is
                        // written into the SQL text rather than bound as a parameter.
                        if (iw.Type == Model.Config.Types.ConfigItemTypes.Service)
                        {
                            filterIntegrationSql.Add(string.Format("I.[SystemId] = {0}", iw.Id));
                        }
                        else if (iw.Type == Model.Config.Types.ConfigItemTypes.Integration)
                        {
                            if (iw.Id.HasValue)
                            {
                                filterIntegrationSql.Add(string.Format("I.[IntegrationId] = {0}", iw.Id));
                            }

                            // When name and description are both given and Strings.Compare holds
                            // for them, one OR clause searches both columns with the Name value;
                            // otherwise each given value gets its own LIKE clause, and those
                            // clauses are ANDed.
                            if (!string.IsNullOrEmpty(iw.Name) && !string.IsNullOrEmpty(iw.Description) && Strings.Compare(iw.Name, iw.Description))
                            {
                                filterIntegrationSql.Add(CreateLikeEscaped(p, "@filterIntegrationNameDescription", "(I.[Name] {0} OR I.[Description] {0})", iw.Name));
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(iw.Name))
                                {
                                    filterIntegrationSql.Add(CreateLikeEscaped(p, "@filterIntegrationName", "I.[Name] {0}", iw.Name));
                                }

                                if (!string.IsNullOrEmpty(iw.Description))
                                {
                                    filterIntegrationSql.Add(CreateLikeEscaped(p, "@filterIntegrationDescription", "I.[Description] {0}", iw.Description));
                                }
                            }
                        }
                    }
                }

                // Runs once per group, after the inner loop; only property filters whose Type is
                // Integration are used.
                if (queryWhereGroup.Key == typeof(IntItemPropertyWhere))
                {
                    foreach (var w in queryWhereGroup.ToList().Cast<IntItemPropertyWhere>().ToList().GroupBy(g => g.Type))
                    {
                        if (w.Key == Model.Config.Types.ConfigItemTypes.Integration)
                        {
                            // Values for the same property are ORed and bracketed; different
                            // properties are ANDed with the rest. Values 4 and 7 for SystemId
                            // become (I.[SystemId] = @filterIntegrationProperty0 OR I.[SystemId] =
                            // @filterIntegrationProperty1).
                            foreach (var iw in w.ToList().GroupBy(g => g.PropertyName))
                            {
                                // Aggregate forces the lazy Select, so parameters are added at
                                // this point; a GroupBy group is never empty, so Aggregate always
                                // has a first element.
                                var x = iw.Select(i =>
                                {
                                    string parameterName = "@filterIntegrationProperty" + propertyParameterIndex++;
                                    p.Add(parameterName, i.Value);
                                    // The property name becomes a column identifier, so it is
                                    // bracketed with any ] doubled; a null name gives I.[].
                                    return string.Format("I.[{0}] = {1}", (i.PropertyName ?? string.Empty).Replace("]", "]]"), parameterName);
                                }).Aggregate((Current, Next) => Current + " OR " + Next);
                                // Count() enumerates the group again, not the projected sequence,
                                // so no extra parameters are added.
                                if (iw.Count() > 1)
                                {
                                    filterIntegrationSql.Add("(" + x + ")");
                                }
                                else
                                {
                                    filterIntegrationSql.Add(x);
                                }
                            }
                        }
                    }
                }
            }

            // With includeDeleted false this condition is always present, so in the default case
            // Select and Count both get a WHERE clause.
            if (!includeDeleted)
            {
                filterIntegrationSql.Add("I.[IsDeleted] = 0");
            }

            if (filterIntegrationSql.Count > 0)
            {
                sql.AppendLine("WHERE");
                // Example: an Integration ItemWhere with Id 5 and the default deletion setting
                // yields WHERE followed by I.[IntegrationId] = 5 AND I.[IsDeleted] = 0.
                sql.AppendLine(filterIntegrationSql.Aggregate((Current, Next) => Current + " AND " + Next));
            }
        }
        /// <summary>
        /// Binds value as a contains pattern under parameterName and returns format with its {0}
        /// replaced by the LIKE ... ESCAPE text.
        /// </summary>
        private static string CreateLikeEscaped(DynamicParameters p, string parameterName, string format, string value)
        {
            string escapedValue = BaseLogDatabaseHelper.MakeStringSafeForTSql(value);
            // Backslash is doubled first so the backslashes added for %, _ and [ are not doubled
            // again; those three then match literally. If the first step leaves 50%_a unchanged,
            // it becomes 50\%\_a and is bound as %50\%\_a%.
            escapedValue = escapedValue.Replace(@"\", @"\\").Replace("%", @"\%").Replace("_", @"\_").Replace("[", @"\[");
            p.Add(parameterName, string.Format("%{0}%", escapedValue));
            // The C# literal produces ESCAPE '\', telling SQL Server that a backslash makes the
            // next character literal.
            string likeEsacped = "LIKE " + parameterName + " ESCAPE '\\'";
            return string.Format(format, likeEsacped);
        }
        /// <summary>
        /// Runs the built text with a 300-second command timeout; ToList materializes the rows
        /// before the connection is disposed.
        /// </summary>
        private List<Integration> RawQuery_Select(string sql, DynamicParameters p)
        {
            using (SqlConnection conn = GetSqlConnection())
            {
                return conn.Query<Integration>(sql, p, commandTimeout: 300, commandType: CommandType.Text).ToList();
            }
        }
        /// <summary>
        /// Rebuilds a comma-separated sort string term by term as I.[column] with an optional
        /// direction, and defaults to I.[Name] when blank. For example, "i.[Name] desc, Created"
        /// becomes "I.[Name] DESC, I.[Created]".
        /// </summary>
        private string GetOrderByClause(string orderBy)
        {
            if (string.IsNullOrWhiteSpace(orderBy))
            {
                return "I.[Name]";
            }

            var terms = new List<string>();
            foreach (var part in orderBy.Split(','))
            {
                string term = part.Trim();
                string direction = string.Empty;
                int lastSpace = term.LastIndexOf(' ');
                // A trailing word counts as a direction only when it is ASC or DESC in any case;
                // otherwise it stays in the column text, so "Name foo" becomes I.[Name foo].
                if (lastSpace > 0)
                {
                    string last = term.Substring(lastSpace + 1);
                    if (last.Equals("ASC", StringComparison.OrdinalIgnoreCase) || last.Equals("DESC", StringComparison.OrdinalIgnoreCase))
                    {
                        direction = " " + last.ToUpperInvariant();
                        term = term.Substring(0, lastSpace).Trim();
                    }
                }

                // The alias prefix is stripped in any case so it is not doubled when I. is added
                // back below.
                if (term.StartsWith("I.", StringComparison.OrdinalIgnoreCase))
                {
                    term = term.Substring(2);
                }

                // An already bracketed name is unwrapped and its doubled ]] undone, so it is not
                // escaped twice on the way out.
                if (term.Length > 1 && term.StartsWith("[") && term.EndsWith("]"))
                {
                    term = term.Substring(1, term.Length - 2).Replace("]]", "]");
                }

                // An empty term, such as the part after the trailing comma in "Name," or a bare
                // "I.", is rejected instead of producing I.[].
                if (term.Length == 0)
                {
                    throw new ArgumentException("Invalid order by clause.", nameof(orderBy));
                }

                // Every ] is doubled, which keeps the term inside one bracketed identifier.
                terms.Add("I.[" + term.Replace("]", "]]") + "]" + direction);
            }

            return string.Join(", ", terms);
        }
        /// <summary>
        /// Counts with the same CreateWhere filters as Select, without paging, so a total and its
        /// pages agree on which rows qualify; the NOLOCK hint reads without taking shared locks.
        /// </summary>
        public int Count(List<IQueryWhere> queryWhere)
        {
            DynamicParameters p = new DynamicParameters();
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT COUNT(1) FROM [Integrations] I WITH (NOLOCK)");
            CreateWhere(sql, p, queryWhere);
            try
            {
                string rawSql = sql.ToString();
                return CountRawQuery(rawSql, p);
            }
            catch
            {
                throw;
            }
        }

        #region Read

        /// <summary>
        /// Procedure read with the parameters from GetDefaultParameters plus optional custom meta
        /// data filters. It uses the fetch plan that carries the custom meta data read, and the key
        /// selector gives QueryMultiSelect each integration's id.
        /// </summary>
        public List<Integration> SelectAll(bool includeDeleted, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            var parameters = this.GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
            parameters.AddCustomMetaDataFilters(customMetaDataFilters);

            return QueryMultiSelect(parameters, "cnfg_Integrations_SelectAll", this.GetDataToFetch(false, true), (i => i.IntegrationId.Value));
        }
        /// <summary>
        /// Returns flat Integration rows with no nested services; roleIds go in as a table
        /// parameter. filter is sent only when non-empty and orderBy only when not blank, so
        /// otherwise the procedure's own defaults apply.
        /// </summary>
        public List<Integration> SelectLightInMonitorViewsByRoles(List<int> roleIds, bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            var parameters = new DynamicParameters();
            IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");
            parameters.Add("@numberOfItems", numberOfItems);
            parameters.Add("@page", page);
            parameters.Add("@includeDeleted", includeDeleted);
            if (!string.IsNullOrEmpty(filter))
            {
                parameters.Add("@filter", filter);
            }

            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                parameters.Add("@orderBy", orderBy);
            }

            using (var conn = GetSqlConnection())
            {
                return conn.Query<Integration>("cnfg_Integrations_SelectLightInMonitorViewsByRoles", parameters, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Maps the procedure's rows straight to IntegrationMonitorStatus, with roleIds passed as a
        /// table parameter.
        /// </summary>
        public List<IntegrationMonitorStatus> SelectStatusByRoles(List<int> roleIds)
        {
            var parameters = new DynamicParameters();
            IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");

            using (var conn = GetSqlConnection())
            {
                return conn.Query<IntegrationMonitorStatus>("cnfg_Integrations_MonitorViews_Status_SelectByRoles", parameters, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Takes the same filter and custom meta data inputs as SelectAll but no paging or order.
        /// </summary>
        public int CountAll(bool includeDeleted, string filter = "", List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter);
            }
            p.AddCustomMetaDataFilters(customMetaDataFilters);

            return Count(p, "cnfg_Integrations_CountAll");
        }

        /// <summary>
        /// Count counterpart to SelectLightInMonitorViewsByRoles, with the same role table,
        /// deletion flag and filter but no paging or order.
        /// </summary>
        public int CountInMonitorViewsByRoles(List<int> roleIds, bool includeDeleted, string filter = "")
        {
            DynamicParameters p = new DynamicParameters();
            IdArrayTableType.AddIdTable(p, roleIds, "roleIds");
            p.Add("@includeDeleted", includeDeleted);
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter);
            }

            return Count(p, "cnfg_Integrations_CountInMonitorViewsByRoles");
        }

        /// <summary>
        /// Goes through the private Query method, so rows come back folded into integrations with
        /// nested services, contracts, message types and endpoints.
        /// </summary>
        public List<Integration> SelectByMessageViewId(int messageViewId, bool includeDeleted)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@messageViewId", messageViewId);
            p.Add("@includeDeleted", includeDeleted);

            return Query(p, "cnfg_Integrations_SelectByMessageViewId");
        }

        #endregion

        #region Change

        /// <summary>
        /// Creates the integration and all its links inside one transaction scope, then returns it
        /// re-read. The helper repositories use this instance's connection string and user. If any
        /// step throws, Complete is skipped and disposing the scope rolls back the work done in it.
        /// </summary>
        public Integration Insert(Integration integration, Guid correlationId)
        {
            CustomFields CustomFields = new CustomFields(connectionString, currentUser);
            CustomMetaDatas CustomMetaDatas = new CustomMetaDatas(connectionString, currentUser);
            Base.MessageViews MessageViews = new Base.MessageViews(connectionString, currentUser);

            var p = this.GetDefaultInsertUpdateParameters(integration, correlationId, false);

            Integration i;

            // Required joins an ambient transaction when one exists, so an outer caller's scope
            // then decides the final commit.
            using (TransactionScope tran = new TransactionScope(TransactionScopeOption.Required))
            {
                // Insert integration.
                i = this.QueryMultiSelect(p, "cnfg_Integrations_Insert", this.GetDataToFetch(), (a => a.IntegrationId.Value)).Single();
                // The new id is copied onto the caller's object because every later step reads
                // integration.IntegrationId.
                integration.IntegrationId = i.IntegrationId;

                // Insert services in integration.
                this.InsertServicesInIntegration(integration, null, correlationId);

                // Insert contracts in integration.
                this.InsertContractsInIntegration(integration, null, correlationId);

                //Insert custom fields.
                CustomFields.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(integration, null, correlationId);

                // Insert custom meta data.
                CustomMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(integration, null, correlationId);
                
                // Insert monitor views.
                MessageViews.WithoutTransaction_InsertMessageViewsInIntegration(integration.IntegrationId, integration.MonitorViews, null, correlationId);

                // Insert log views.
                MessageViews.WithoutTransaction_InsertMessageViewsInIntegration(integration.IntegrationId, integration.LogViews, null, correlationId);

                // Reached only when every step succeeded. The null old lists passed above make
                // each helper treat every given service, contract, field, meta data item and view
                // as new.
                tran.Complete();
            }
            
            // Runs after the scope is disposed and loads monitor and log views as well.
            return SelectById(i.IntegrationId.Value, true);
        }

        /// <summary>
        /// Brings the stored integration in line with the given object. Inside one scope it reads
        /// the current state, removes links no longer wanted, runs the update procedure, then adds
        /// new links. The old lists captured at the start are the baseline for both the delete and
        /// the insert passes.
        /// </summary>
        public Integration Update(Integration integration, Guid correlationId)
        {
            Services Services = new Services(connectionString, currentUser);
            Contracts Contracts = new Contracts(connectionString, currentUser);
            CustomFields CustomFields = new CustomFields(connectionString, currentUser);
            CustomMetaDatas CustomMetaDatas = new CustomMetaDatas(connectionString, currentUser);
            Base.MessageViews MessageViews = new Base.MessageViews(connectionString, currentUser);

            // On top of the shared insert/update parameters, the update sends isActive, isDeleted
            // and the id.
            var p = GetDefaultInsertUpdateParameters(integration, correlationId, true);
            p.Add("@isActive", integration.IsActive);
            p.Add("@isDeleted", integration.IsDeleted);
            p.Add("@integrationId", integration.IntegrationId);


            using (TransactionScope tran = new TransactionScope(TransactionScopeOption.Required))
            {
                // Current state is read inside the scope and before any change, and it is the
                // baseline for every diff below.
                var currentIntegration = this.SelectById(integration.IntegrationId.Value, true);
                
                // Services come from the loaded integration; contracts, custom fields and custom
                // meta data are read by their own repositories.
                var oldServices = currentIntegration.Services;
                var oldContracts = Contracts.SelectLightByIntegrationId(integration.IntegrationId.Value);
                var oldCustomFields = CustomFields.SelectByIntegrationId(integration.IntegrationId.Value);
                var oldCustomMetaDatas = CustomMetaDatas.SelectByIntegrationId(integration.IntegrationId.Value);

                // A null Services or Contracts list on the input removes every existing link of
                // that kind, while null view lists leave views as they are.
                this.DeleteServicesInIntegration(integration, oldServices, correlationId);
                this.DeleteContractsInIntegration(integration, oldContracts, correlationId);
                CustomFields.WithoutTransaction_DeleteCustomFieldsForIRepositoryItem(integration, oldCustomFields, correlationId);
                CustomMetaDatas.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(integration, oldCustomMetaDatas, correlationId);

                // When both view lists are null, view links are left untouched; otherwise links
                // whose ids are in neither list are removed. Every view must carry a
                // MessageViewId, since .Value throws for a missing one.
                if(integration.MonitorViews != null || integration.LogViews != null)
                {
                    var monitorViewIdsToKeep = new List<int>();
                    if (integration.MonitorViews != null)
                    {
                        monitorViewIdsToKeep.AddRange(integration.MonitorViews.Select(v => v.MessageViewId.Value).ToList());
                    }

                    if (integration.LogViews != null)
                    {
                        monitorViewIdsToKeep.AddRange(integration.LogViews.Select(v => v.MessageViewId.Value).ToList());
                    }

                    MessageViews.WithoutTransaction_DeleteIntegrationsInMessageViewsByIntegrationId(integration.IntegrationId, monitorViewIdsToKeep, correlationId);
                } 

                // p2 is the same object as p, not a copy.
                var p2 = p;
                // Single throws unless exactly one integration comes back.
                var updated = this.QueryMultiSelect(p2, "cnfg_Integrations_Update", this.GetDataToFetch(), (a => a.IntegrationId.Value)).Single();

                // Inserts are diffed against the old lists, so existing links are not added twice;
                // the view inserts are diffed against the views loaded at the start.
                this.InsertServicesInIntegration(integration, oldServices, correlationId);
                this.InsertContractsInIntegration(integration, oldContracts, correlationId);
                CustomFields.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(integration, oldCustomFields, correlationId);
                CustomMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(integration, oldCustomMetaDatas, correlationId);
                MessageViews.WithoutTransaction_InsertMessageViewsInIntegration(integration.IntegrationId, integration.MonitorViews, currentIntegration.MonitorViews, correlationId);
                MessageViews.WithoutTransaction_InsertMessageViewsInIntegration(integration.IntegrationId, integration.LogViews, currentIntegration.LogViews, correlationId);

                tran.Complete();
            }

            // Re-read after the scope ends, with monitor and log views.
            return SelectById(integration.IntegrationId.Value, true);
        }

        /// <summary>
        /// Passing true makes any call to this member a compile error; the body forwards to
        /// SelectById, and .Value would throw InvalidOperationException for a null id.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public Integration SelectByKey(int? integrationId)
        {
            return this.SelectById(integrationId.Value);
        }

        /// <summary>
        /// Returns null when no row matches. With includeMonitorAndLogViews the full fetch plan is
        /// used and the procedure gets the same flag; otherwise the plain plan is used.
        /// </summary>
        public Integration SelectById(int integrationId, bool includeMonitorAndLogViews = false)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@integrationId", integrationId);
            p.Add("@includeMonitorAndLogViews", includeMonitorAndLogViews);

            return this.QueryMultiSelect(p, "cnfg_Integrations_SelectByKey", this.GetDataToFetch(includeMonitorAndLogViews), (i => i.IntegrationId.Value)).FirstOrDefault();
        }

        /// <summary>
        /// Goes through the folding Query method and returns the first integration, or null when
        /// the name matches nothing.
        /// </summary>
        public Integration SelectByName(string name)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@integrationName", name);

            return this.Query(p, "cnfg_Integrations_SelectByName").FirstOrDefault();
        }

        /// <summary>
        /// Only the id from the passed object is used, together with the current user and
        /// correlation id.
        /// </summary>
        public void Delete(Integration integration, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@integrationId", integration.IntegrationId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_Integrations_Delete");
        }

        /// <summary>
        /// Takes the same three inputs as Delete but calls the restore procedure.
        /// </summary>
        public void Restore(Integration integration, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@integrationId", integration.IntegrationId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_Integrations_Restore");
        }
        /// <summary>
        /// Removes each stored service link whose id is not in the new list, compared with
        /// Service_Id_Comparer. With old ids {1,2,3} and new {2,4}, links 1 and 3 are removed. A
        /// null new list removes every old link, and oldServices must be non-null.
        /// </summary>
        private void DeleteServicesInIntegration(Integration integration, List<Service> oldServices, Guid correlationId)
        {
            List<Service> servicesToDelete;
            if (integration.Services != null)
            {
                servicesToDelete = oldServices.Except(integration.Services, new Service_Id_Comparer()).ToList();
            }
            else
            {
                servicesToDelete = oldServices;
            }

            foreach (var s in servicesToDelete)
            {
                var p = new DynamicParameters();
                p.Add("@integrationId", integration.IntegrationId.Value);
                p.Add("@serviceId", s.ServiceId.Value);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);
                this.Execute(p, "cnfg_ServicesInIntegrations_Delete");
            }
        }

        /// <summary>
        /// Adds a link for each given service whose id is not already stored. With old ids {1,2,3}
        /// and new {2,4}, only 4 is added. A null or empty new list adds nothing; a null old list
        /// means every service is new.
        /// </summary>
        private void InsertServicesInIntegration(Integration integration, List<Service> oldServices, Guid correlationId)
        {
            if (integration.Services == null || integration.Services.Count == 0)
            {
                return;
            }

            if (oldServices == null)
            {
                oldServices = new List<Service>();
            }

            foreach (var s in integration.Services)
            {
                if (!oldServices.Contains(s, new Service_Id_Comparer()))
                {
                    var p = new DynamicParameters();
                    p.Add("@integrationId", integration.IntegrationId);
                    p.Add("@serviceId", s.ServiceId);
                    p.Add("@domainUser", currentUser);
                    p.Add("@correlationId", correlationId);
                    this.Execute(p, "cnfg_ServicesInIntegrations_Insert");
                }
            }
        }

        /// <summary>
        /// Contract version of DeleteServicesInIntegration, compared with Contract_Id_Comparer; a
        /// null new list removes every old contract link.
        /// </summary>
        private void DeleteContractsInIntegration(Integration integration, List<Contract> oldContracts, Guid correlationId)
        {
            List<Contract> contractsToDelete;
            if (integration.Contracts != null)
            {
                contractsToDelete = oldContracts.Except(integration.Contracts, new Contract_Id_Comparer()).ToList();
            }
            else
            {
                contractsToDelete = oldContracts;
            }

            foreach (var c in contractsToDelete)
            {
                var p = new DynamicParameters();
                p.Add("@integrationId", integration.IntegrationId.Value);
                p.Add("@contractId", c.ContractId.Value);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);
                this.Execute(p, "cnfg_ContractsInIntegrations_Delete");
            }
        }

        /// <summary>
        /// Adds links only for contracts whose id is not in oldContracts; a null or empty input
        /// list adds nothing.
        /// </summary>
        private void InsertContractsInIntegration(Integration integration, List<Contract> oldContracts, Guid correlationId)
        {
            if(integration.Contracts == null || integration.Contracts.Count == 0)
            {
                return;
            }

            if(oldContracts == null)
            {
                oldContracts = new List<Contract>();
            }

            foreach (var c in integration.Contracts)
            {
                if (!oldContracts.Contains(c, new Contract_Id_Comparer()))
                {
                    var p = new DynamicParameters();
                    p.Add("@integrationId", integration.IntegrationId);
                    p.Add("@contractId", c.ContractId);
                    p.Add("@domainUser", currentUser);
                    p.Add("@correlationId", correlationId);
                    this.Execute(p, "cnfg_ContractsInIntegrations_Insert");
                }
            }
        }

        /// <summary>
        /// SingleOrDefault returns null for no row and throws if the procedure returns more than
        /// one.
        /// </summary>
        public Integration SelectLightByIntegrationIdAndRolesInMonitorViews(int integrationId, List<int> roleIds)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@integrationId", integrationId);
            IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");

            using (var conn = GetSqlConnection())
            {
                return conn.Query<Integration>("cnfg_Integrations_SelectLightByIntegrationIdAndRolesInMonitorViews", parameters, commandType: CommandType.StoredProcedure).SingleOrDefault();
            }
        }

        /// <summary>
        /// Flat, unpaged read from the light procedure; no services or contracts are attached to
        /// the results.
        /// </summary>
        public List<Integration> SelectByServiceId(int serviceId, bool includeDeleted)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@serviceId", serviceId);
            parameters.Add("@includeDeleted", includeDeleted);

            using (var conn = GetSqlConnection())
            {
                return conn.Query<Integration>("cnfg_Integrations_SelectLightByServiceId", parameters, commandType: CommandType.StoredProcedure).ToList();
            }

        }

        /// <summary>
        /// Flat, unpaged read by contract; like the two-argument SelectByServiceId, it attaches
        /// nothing.
        /// </summary>
        public List<Integration> SelectByContractId(int contractId, bool includeDeleted)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@contractId", contractId);
            parameters.Add("@includeDeleted", includeDeleted);

            using (var conn = GetSqlConnection())
            {
                return conn.Query<Integration>("cnfg_Integrations_SelectLightByContractId", parameters, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Paged overload of SelectByServiceId; unlike the two-argument one, it returns nested
        /// objects through Query.
        /// </summary>
        public List<Integration> SelectByServiceId (int serviceId, bool includeDeleted, int numberOfItems, int page, string filter="", string orderBy="")
        {
            var parameters = new DynamicParameters();
            parameters.Add("@serviceId", serviceId);
            parameters.Add("@includeDeleted", includeDeleted);
            parameters.Add("@numberOfItems", numberOfItems);
            parameters.Add("@page", page);
            if (!string.IsNullOrEmpty(filter))
            {
                parameters.Add("@filter", filter);
            }

            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                parameters.Add("@orderBy", orderBy);
            }

            return this.Query(parameters, "cnfg_Integrations_SelectByServiceId");
        }

        /// <summary>
        /// Count for the paged SelectByServiceId, with the same service, deletion and filter
        /// inputs.
        /// </summary>
        public int CountByServiceId(int serviceId, bool includeDeleted, string filter="")
        {
            var p = new DynamicParameters();
            p.Add("@serviceId", serviceId);
            p.Add("@includeDeleted", includeDeleted);
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter);
            }

            return this.Count(p, "cnfg_Integrations_CountByServiceId");
        }

        public List<Integration> SelectBySystemId(int systemId, bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            var parameters = new DynamicParameters();
            parameters.Add("@systemId", systemId);
            parameters.Add("@includeDeleted", includeDeleted);
            parameters.Add("@numberOfItems", numberOfItems);
            parameters.Add("@page", page);
            parameters.Add("@light", false);
            if (!string.IsNullOrEmpty(filter))
            {
                parameters.Add("@filter", filter);
            }

            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                parameters.Add("@orderBy", orderBy);
            }

            return this.Query(parameters, "cnfg_Integrations_SelectBySystemId");
        }

        public List<Integration> SelectLightBySystemId(int systemId, bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            var parameters = new DynamicParameters();
            parameters.Add("@systemId", systemId);
            parameters.Add("@includeDeleted", includeDeleted);
            parameters.Add("@numberOfItems", numberOfItems);
            parameters.Add("@page", page);
            parameters.Add("@light", true);
            if (!string.IsNullOrEmpty(filter))
            {
                parameters.Add("@filter", filter);
            }

            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                parameters.Add("@orderBy", orderBy);
            }

            using (var conn = GetSqlConnection())
            {
                return conn.Query<Integration>("cnfg_Integrations_SelectBySystemId", parameters, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Count for the SelectBySystemId reads, with no light flag.
        /// </summary>
        public int CountBySystemId(int systemId, bool includeDeleted, string filter = "")
        {
            var p = new DynamicParameters();
            p.Add("@systemId", systemId);
            p.Add("@includeDeleted", includeDeleted);
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter);
            }

            return this.Count(p, "cnfg_Integrations_CountBySystemId");
        }
        #endregion

        #region GetDataToFetch
        /// <summary>
        /// Reads a grid of (service id, System) pairs split at SystemId and sets System on every
        /// loaded service with that id, across all integrations in iD. The mapper returns a dummy
        /// 1, and ToList drains the grid.
        /// </summary>
        private void SystemReader(QueryMultiSelectData<Integration> tpl, Dictionary<int, Integration> iD, SqlMapper.GridReader g)
        {
             g.Read<int, Model.Config.System, int>((serviceId, system) =>
            {
                foreach (var i in iD.Values)
                {
                    var s = i.Services.FirstOrDefault(ser => ser.ServiceId == serviceId);
                    if (s != null)
                    {
                        s.System = system;
                    }
                }

                return 1;
            } , "SystemId").ToList();
        }

        /// <summary>
        /// Appends each transport contract to every loaded service with the given id, creating the
        /// list on first use, so one instance can sit under several integrations.
        /// </summary>
        private void TransportContractReader(QueryMultiSelectData<Integration> tpl, Dictionary<int, Integration> iD, SqlMapper.GridReader g)
        {
            g.Read<int, TransportContract, int>((serviceId, tc) =>
            {
                foreach (var i in iD.Values)
                {
                    var s = i.Services.FirstOrDefault(ser => ser.ServiceId == serviceId);
                    if (s != null)
                    {
                        if (s.TransportContracts == null)
                        {
                            s.TransportContracts = new List<TransportContract>();
                        }

                        s.TransportContracts.Add(tc);
                    }
                }

                return 1;
            }, "TransportContractId").ToList();
        }

        /// <summary>
        /// Attaches message types by transport contract id, so it only finds contracts already
        /// added by TransportContractReader, which is passed ahead of it in GetDataToFetch.
        /// </summary>
        private void MessageTypeReader(QueryMultiSelectData<Integration> tpl, Dictionary<int, Integration> iD, SqlMapper.GridReader g)
        {
            g.Read<int, MessageType, int>((transportContractId, mt) =>
            {
                foreach (var i in iD.Values)
                {
                    if (i.Services != null)
                    {
                        foreach (var s in i.Services)
                        {
                            if (s.TransportContracts != null)
                            {
                                var tc = s.TransportContracts.FirstOrDefault(t => t.TransportContractId == transportContractId);
                                if (tc != null)
                                {
                                    if (tc.MessageTypes == null)
                                    {
                                        tc.MessageTypes = new List<MessageType>();
                                    }

                                    tc.MessageTypes.Add(mt);
                                }
                            }
                        }
                    }
                }

                return 1;
            }, "MessageTypeId").ToList();
        }

        /// <summary>
        /// Same lookup as MessageTypeReader, but adds endpoints to the matching transport
        /// contracts.
        /// </summary>
        private void EndPointReader(QueryMultiSelectData<Integration> tpl, Dictionary<int, Integration> iD, SqlMapper.GridReader g)
        {
            g.Read<int, EndPoint, int>((transportContractId, ep) =>
            {
                foreach(var i in iD.Values)
                {
                    if (i.Services != null)
                    {
                        foreach (var s in i.Services)
                        {
                            if (s != null && s.TransportContracts != null)
                            {
                                var tc = s.TransportContracts.FirstOrDefault(t => t.TransportContractId == transportContractId);
                                if (tc != null)
                                {
                                    if (tc.EndPoints == null)
                                    {
                                        tc.EndPoints = new List<EndPoint>();
                                    }

                                    tc.EndPoints.Add(ep);
                                }
                            }
                        }
                    }
                }

                return 1;
            }, "EndPointId").ToList();
         
        }

        /// <summary>
        /// Adds each tag to the view with that id in MonitorViews or, if none matches, in LogViews.
        /// The as cast yields null for a view that does not implement the MessageView interface,
        /// and the tag is then skipped for that integration.
        /// </summary>
        private void ArticleTagReader(QueryMultiSelectData<Integration> tpl, Dictionary<int, Integration> iD, SqlMapper.GridReader g)
        {
            g.Read<int, ArticleTag, int>((messageViewId, at) =>
            {
                foreach (var i in iD.Values)
                {
                    var mV = i.MonitorViews.FirstOrDefault(m => m.MessageViewId.Value == messageViewId) as Model.Config.Interfaces.MessageView;
                    if (mV == null)
                    {
                        mV = i.LogViews.FirstOrDefault(m => m.MessageViewId.Value == messageViewId) as Model.Config.Interfaces.MessageView;
                    }
                    if (mV != null)
                    {
                        if (mV.Tags == null)
                        {
                            mV.Tags = new List<ArticleTag>();
                        }
                        mV.Tags.Add(at);
                    }
                }

                return 1;
            }, "ArticleTagId").ToList();
        }
            
        /// <summary>
        /// Builds the three fetch plans once per instance, on the first call, and returns one of
        /// them; the views flag takes priority over the custom meta data flag.
        /// </summary>
        private List<QueryMultiSelectData<Integration>> GetDataToFetch(bool includeMonitorAndLogViews = false, bool includeCustomMetaData = false)
        {
            if (_dataToFetch == null)
            {
                // The reader arguments follow the type arguments after Integration, and null is
                // passed at the Service, MonitorView and LogView positions.
                this._dataToFetch_WithMonitorAndLogViews = this.MakeReadMethods<Integration, Service, global::VALRITO.Libraries.Model.Config.System, TransportContract, MessageType, EndPoint, MonitorView, LogView, ArticleTag>(null, this.SystemReader, this.TransportContractReader, this.MessageTypeReader, this.EndPointReader, null, null, this.ArticleTagReader);
                // Two entries get MessageViewId as their split column, and Take(5) below leaves
                // both out of the plain and custom meta data plans.
                this._dataToFetch_WithMonitorAndLogViews[5].SplitOn = "MessageViewId";
                this._dataToFetch_WithMonitorAndLogViews[6].SplitOn = "MessageViewId";
                this._dataToFetch = this._dataToFetch_WithMonitorAndLogViews.Take(5).ToList();
                this._dataToFetch_WithCustomMetaData = this._dataToFetch_WithMonitorAndLogViews.Take(5).ToList();
                // The custom meta data read is added only to its own list. Take made a new list,
                // but its first five entries are the same objects as in the full plan, so a change
                // to one of them shows in every plan.
                this._dataToFetch_WithCustomMetaData.Add(this.MakeReadMethod<Integration, CustomMetaData>(this.DefaultReadMethod_CustomMetaDataFilterResult<Integration>));
            }

            if(includeMonitorAndLogViews)
            {
                return this._dataToFetch_WithMonitorAndLogViews;
            }

            if (includeCustomMetaData)
            {
                return this._dataToFetch_WithCustomMetaData;
            }

            return this._dataToFetch;
        }
        #endregion

        /// <summary>
        /// Folds one flat result set into nested objects. Each row maps to six objects split at the
        /// named id columns, and a new integration, service or transport contract starts only when
        /// its id differs from the previous row's. Rows must therefore arrive sorted by
        /// integration, then service, then contract; an id that reappears later creates a second
        /// entry.
        /// </summary>
        private List<Integration> Query(DynamicParameters p, string procedureName)
        {
            Integration current = null;
            Service currentService = null;
            TransportContract currentTransportContract = null;
            var integrations = new List<Integration>();

            using (SqlConnection conn = GetSqlConnection())
            {
                // Dapper buffers by default, so the map runs over every row before Query returns;
                // its return value is discarded, and integrations holds the result.
                conn.Query<Integration, Service, Model.Config.System, TransportContract, MessageType, EndPoint, Integration>(procedureName, (i, s, sys, tc, mt, e) =>
                {
                    if (current == null || current.IntegrationId != i.IntegrationId)
                    {
                        i.Services = new List<Service>();
                        integrations.Add(i);
                        current = i;
                        // A new integration clears the current service so its first service is
                        // always added; the transport contract is cleared when a new service
                        // starts.
                        currentService = null;
                    }

                    if (s != null)
                    {
                        if (currentService == null || currentService.ServiceId != s.ServiceId)
                        {
                            s.TransportContracts = new List<TransportContract>();
                            s.System = sys;
                            currentService = s;
                            // Add service
                            current.Services.Add(currentService);

                            currentTransportContract = null;
                        }
                    }

                    if (tc != null)
                    {
                        if (currentTransportContract == null || currentTransportContract.TransportContractId != tc.TransportContractId)
                        {
                            tc.MessageTypes = new List<MessageType>();
                            tc.EndPoints = new List<EndPoint>();

                            currentTransportContract = tc;
                            // Add transport contract
                            currentService.TransportContracts.Add(currentTransportContract);
                        }
                    }

                    if (mt != null)
                    {
                        // Message types and endpoints repeat across rows because the join
                        // multiplies them: a contract with 2 message types and 3 endpoints arrives
                        // as 6 rows, and these Any checks keep 2 and 3.
                        if (!currentTransportContract.MessageTypes.Any(mtype => mtype.MessageTypeId == mt.MessageTypeId))
                        {
                            // Add message type
                            currentTransportContract.MessageTypes.Add(mt);
                        }
                    }

                    if (e != null)
                    {
                        if (!currentTransportContract.EndPoints.Any(epoint => epoint.EndPointId == e.EndPointId))
                        {
                            currentTransportContract.EndPoints.Add(e);
                            // Add end point
                        }
                    }

                    return current;
                }, p, splitOn: "ServiceId,SystemId,TransportContractId,MessageTypeId,EndPointId", commandType: CommandType.StoredProcedure);
            }

            return integrations;
        }
    }
}
