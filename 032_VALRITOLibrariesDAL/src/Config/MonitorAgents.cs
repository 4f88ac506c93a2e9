/*
 * Reads and writes monitor agents through SQL Server stored procedures using Dapper. Full reads go
 * through Query, which turns joined agent, resource, category and application rows into one object
 * graph per agent; light reads use Query_Basic, which maps flat agents only. Writes build
 * DynamicParameters and run one procedure each, sending currentUser as @domainUser, except Delete,
 * which runs the agent delete and three dependent deletes inside one TransactionScope. The two
 * internal WithoutTransaction_ methods sync which agents belong to a monitor view by comparing the
 * new and old lists by id, and leave any transaction to their caller.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Comparers;
using VALRITO.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.DAL.Config {
    public class MonitorAgents : DataAccess {

        public MonitorAgents(string connectionString, string currentUser) : base(connectionString, currentUser) { }

        public List<MonitorAgent> SelectAll(bool includeDeleted) {
            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            return Query(p, "cnfg_MonitorAgents_SelectAll");
        }

        /// <summary>
        /// Uses the same procedure as the unpaged overload; filter and agentType are added only
        /// when non-empty and orderBy only when not whitespace, so otherwise the procedure's own
        /// defaults apply. The ToList call copies the list Query already built.
        /// </summary>
        public List<MonitorAgent> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string agentType = "", bool basicModel = false, string orderBy = null) {
            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            p.Add("@basicModel", basicModel);

            if (!string.IsNullOrEmpty(filter)) {
                p.Add("@filter", filter);
            }

            if (!string.IsNullOrEmpty(agentType)) {
                p.Add("@agentType", agentType);
            }

            if (!string.IsNullOrWhiteSpace(orderBy)) {
                p.Add("@orderBy", orderBy);
            }

            return Query(p, "cnfg_MonitorAgents_SelectAll").ToList();
        }
        /// <summary>
        /// Applies the same rules for leaving out filter and agentType as the paged SelectAll, so
        /// both procedures receive the same filters; no paging values are sent.
        /// </summary>
        public int CountAll(bool includeDeleted, string filter = "", string agentType = "") {
            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            if (!string.IsNullOrEmpty(filter)) {
                p.Add("@filter", filter);
            }

            if (!string.IsNullOrEmpty(agentType)) {
                p.Add("@agentType", agentType);
            }

            return Count(p, "cnfg_MonitorAgents_CountAll");
        }
        /// <summary>
        /// Query groups rows per agent id, so one agent yields one object; FirstOrDefault returns
        /// null when no row matches.
        /// </summary>
        public MonitorAgent SelectById(int monitorAgentId, bool basicModel = false) {
            DynamicParameters p = new DynamicParameters();
            p.Add("@monitorAgentId", monitorAgentId);
            p.Add("@basicModel", basicModel);

            return Query(p, "cnfg_MonitorAgents_SelectById").FirstOrDefault();
        }
        /// <summary>
        /// Virtual so a subclass can replace the lookup; returns null when no agent has this name.
        /// </summary>
        public virtual MonitorAgent SelectByName(string name) {
            DynamicParameters p = new DynamicParameters();
            p.Add("@name", name);

            return Query(p, "cnfg_MonitorAgents_SelectByName").FirstOrDefault();
        }

        public List<MonitorAgent> SelectByMonitorViewId(int monitorViewId, bool includeDeleted) {
            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@monitorViewId", monitorViewId);

            return Query(p, "cnfg_MonitorAgents_SelectByMonitorViewId").ToList();
        }

        /// <summary>
        /// Uses Query_Basic, so the returned agents do not get Resources, Categories or
        /// Applications filled by this class. Unlike SelectAll, filter is always sent, even when
        /// empty.
        /// </summary>
        public List<MonitorAgent> SelectAllByMonitorViewId(int monitorViewId, int numberOfItems, int page, string filter = "", string orderBy = null) {
            DynamicParameters p = new DynamicParameters();
            p.Add("@monitorViewId", monitorViewId);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            p.Add("@filter", filter);

            if (!string.IsNullOrWhiteSpace(orderBy)) {
                p.Add("@orderBy", orderBy);
            }

            return Query_Basic(p, "cnfg_MonitorAgents_SelectAllByMonitorViewId");
        }
        internal List<MonitorAgent> SelectAllByMonitorViewId(int monitorViewId, bool includeDeleted) {
            DynamicParameters p = new DynamicParameters();
            p.Add("@monitorViewId", monitorViewId);

            return Query_Basic(p, "cnfg_MonitorAgents_SelectAllByMonitorViewId");
        }

        /// <summary>
        /// Filter is always sent, matching the paged SelectAllByMonitorViewId.
        /// </summary>
        public int CountAllByMonitorViewId(int monitorViewId, string filter = "") {
            DynamicParameters p = new DynamicParameters();
            p.Add("@monitorViewId", monitorViewId);
            p.Add("@filter", filter);

            return Count(p, "cnfg_MonitorAgents_CountAllByMonitorViewId");
        }

        /// <summary>
        /// Single throws unless the procedure's rows group into exactly one agent.
        /// </summary>
        public MonitorAgent Insert(MonitorAgent monitorAgent, Guid correlationId) {
            DynamicParameters p = CreateDefaultInsertUpdateParameters(monitorAgent, correlationId);

            return Query(p, "cnfg_MonitorAgents_Insert").Single();
        }

        /// <summary>
        /// Shared by Insert and Update: starts from the base's common insert/update parameters and
        /// adds the agent's authentication, URL, polling, timeout and retry settings.
        /// </summary>
        private DynamicParameters CreateDefaultInsertUpdateParameters(MonitorAgent monitorAgent, Guid correlationId) {
            DynamicParameters p = GetDefaultInsertUpdateParameters(monitorAgent, correlationId, false);
            p.Add("@authenticationEnabled", monitorAgent.AuthenticationEnabled);
            p.Add("@authenticationKey", monitorAgent.AuthenticationKey);
            p.Add("@serviceURL", monitorAgent.ServiceURL);
            p.Add("@pollingInterval", monitorAgent.PollingInterval);
            p.Add("@timeout", monitorAgent.Timeout);
            p.Add("@retryCount", monitorAgent.RetryCount);
            p.Add("@retryInterval", monitorAgent.RetryInterval);

            return p;
        }
        public MonitorAgent Update(MonitorAgent monitorAgent, Guid correlationId) {
            DynamicParameters p = CreateDefaultInsertUpdateParameters(monitorAgent, correlationId);

            // Update differs from Insert only by this id parameter.
            p.Add("@monitorAgentId", monitorAgent.MonitorAgentId);

            return Query(p, "cnfg_MonitorAgents_Update").Single();
        }

        /// <summary>
        /// Sends a different field set from Update: server, environment, version, agent type and
        /// the two support flags, not the settings from CreateDefaultInsertUpdateParameters. The
        /// argument is replaced by what the procedure returns, so the result is null when no row
        /// comes back and the caller's object is not changed here.
        /// </summary>
        public MonitorAgent UpdateSync(MonitorAgent monitorAgent, Guid correlationId) {
            DynamicParameters p = new DynamicParameters();

            p.Add("@monitorAgentId", monitorAgent.MonitorAgentId);
            p.Add("@server", monitorAgent.Server);
            p.Add("@environment", monitorAgent.Environment);
            p.Add("@version", monitorAgent.Version);
            p.Add("@agentType", monitorAgent.AgentType);
            p.Add("@isSupportingMetrics", monitorAgent.IsSupportingMetrics);
            p.Add("@isSupportingDynamicValues", monitorAgent.IsSupportingDynamicValues);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            monitorAgent = Query(p, "cnfg_MonitorAgents_UpdateSync").FirstOrDefault();

            return monitorAgent;
        }

        /// <summary>
        /// Saves the ping details for the specified monitor agent.
        /// </summary>
        /// <param name="monitorAgentId">Id of the specific monitor agent that this ping relates to.</param>
        /// <param name="aliveState">Indicates if this agent is alive or not.</param>
        /// <param name="lastPing">The date and time of the last ping.</param>
        public void UpdatePing(int monitorAgentId, bool aliveState, DateTime lastPing) {
            using (SqlConnection conn = GetSqlConnection()) {
                DynamicParameters p = new DynamicParameters();

                p.Add("@monitorAgentId", monitorAgentId);
                p.Add("@isAlive", aliveState);

                // DateTime.MinValue means no ping time and is stored as NULL.
                if (lastPing.Equals(DateTime.MinValue)) {
                    p.Add("@lastPing", DBNull.Value);
                }
                else {
                    p.Add("@lastPing", lastPing);
                }

                p.Add("@domainUser", currentUser);


                // Runs on its own connection without a correlationId, unlike Delete and Restore.
                conn.Execute("cnfg_MonitorAgents_UpdatePing", p, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Updates the log text for the specified monitor agent.
        /// </summary>
        /// <param name="monitorAgentId">Id of the specific monitor agent that want to update the log text.</param>
        /// <param name="logText">Log text.</param>
        public void UpdateLogText(int monitorAgentId, string logText) {
            // Like UpdatePing, no correlationId is sent.
            using (SqlConnection conn = GetSqlConnection()) {
                DynamicParameters p = new DynamicParameters();

                p.Add("@monitorAgentId", monitorAgentId);
                p.Add("@logText", logText);
                p.Add("@domainUser", currentUser);

                conn.Execute("cnfg_MonitorAgents_UpdateLogText", p, commandType: CommandType.StoredProcedure);
            }
        }

        public void Delete(int monitorAgentId, Guid correlationId) {
            using (SqlConnection conn = GetSqlConnection()) {
                DynamicParameters p = new DynamicParameters();
                p.Add("@monitorAgentId", monitorAgentId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                // Complete is reached only after all four procedures succeed; an exception skips
                // it, so the scope is disposed without completing.
                using (TransactionScope scope = new TransactionScope()) {
                    conn.Execute("cnfg_MonitorAgents_Delete", p, commandType: CommandType.StoredProcedure);

                    // The same parameter object goes to every dependent delete, so each receives
                    // @monitorAgentId, @domainUser and @correlationId.
                    conn.Execute("cnfg_Resources_DeleteByMonitorAgentId", p, commandType: CommandType.StoredProcedure);
                    conn.Execute("cnfg_Categories_DeleteByMonitorAgentId", p, commandType: CommandType.StoredProcedure);
                    conn.Execute("cnfg_Applications_DeleteByMonitorAgentId", p, commandType: CommandType.StoredProcedure);

                    scope.Complete();
                }
            }
        }

        /// <summary>
        /// Unlike Delete, only the agent procedure runs here; no resource, category or application
        /// procedures are called.
        /// </summary>
        public void Restore(int monitorAgentId, Guid correlationId) {
            DynamicParameters p = new DynamicParameters();
            p.Add("@monitorAgentId", monitorAgentId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_MonitorAgents_Restore");
        }

        /// <summary>
        /// Deletes view links for agents that are in oldMonitorAgents but not in monitorAgents,
        /// comparing by id. A null new list counts as empty, so every old link is deleted. Example:
        /// old {1,2,3}, new {2,4} removes links 1 and 3. oldMonitorAgents must be non-null, and
        /// each agent deleted must have a MonitorAgentId because .Value is read.
        /// </summary>
        internal void WithoutTransaction_DeleteMonitorAgentsInMonitorView(int monitorViewId, List<MonitorAgent> monitorAgents, List<MonitorAgent> oldMonitorAgents, Guid correlationId) {
            if (monitorAgents == null) {
                monitorAgents = new List<MonitorAgent>();
            }

            List<MonitorAgent> toDelete = oldMonitorAgents.Except(monitorAgents, new MonitorAgent_Id_Comparer()).ToList();
            foreach (MonitorAgent monitorAgent in toDelete) {
                DynamicParameters p = new DynamicParameters();
                p.Add("@monitorAgentId", monitorAgent.MonitorAgentId.Value);
                p.Add("@monitorViewId", monitorViewId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_MonitorAgentsInMonitorViews_Delete");
            }
        }

        /// <summary>
        /// Inserts links only for agents missing from oldMonitorAgents; links that already exist
        /// get no call. Example: old {1,2,3}, new {2,4} inserts only 4. A null or empty new list
        /// returns at once, and a null old list counts as empty, so every agent is inserted.
        /// </summary>
        internal void WithoutTransaction_InsertOrUpdateMonitorAgentsInMonitorView(int monitorViewId, List<MonitorAgent> monitorAgents, List<MonitorAgent> oldMonitorAgents, Guid correlationId) {
            if (monitorAgents == null || monitorAgents.Count == 0) {
                return;
            }
            if (oldMonitorAgents == null) {
                oldMonitorAgents = new List<MonitorAgent>();
            }

            foreach (MonitorAgent monitorAgent in monitorAgents) {
                DynamicParameters p = new DynamicParameters();
                p.Add("@monitorAgentId", monitorAgent.MonitorAgentId);
                p.Add("@monitorViewId", monitorViewId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                // Contains is typed on IConfigItem so the id comparer can be used; the parameters
                // above are built even for agents that are skipped.
                if (!oldMonitorAgents.Contains<IConfigItem>(monitorAgent, new MonitorAgent_Id_Comparer())) {
                    Execute(p, "cnfg_MonitorAgentsInMonitorViews_Insert");
                }
            }
        }

        /// <summary>
        /// The id lists travel as table-valued parameters. The -1 defaults for numberOfItems and
        /// page are sent unchanged, so the procedure decides what they mean.
        /// </summary>
        public List<MonitorAgent> SelectByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems = -1, int page = -1, string filter = "") {
            DynamicParameters p = new DynamicParameters();

            IdArrayTableType.AddIdTable(p, serviceIds, "@serviceIds");
            IdArrayTableType.AddIdTable(p, contractIds, "@contractIds");
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            if (!string.IsNullOrWhiteSpace(filter)) {
                p.Add("@filter", filter);
            }

            return QueryLight<MonitorAgent>(p, "cnfg_MonitorAgents_SelectByServiceIdsOrContractIds");
        }

        /// <summary>
        /// Dapper splits each row into four objects at ResourceId, CategoryId and ApplicationId.
        /// The callback builds monitorAgents through the captured variables, so rows for one agent
        /// must arrive next to each other. Example: rows (A1,R1,C1,X1), (A1,R2,C1,X1),
        /// (A2,null,null,null) give A1 with two resources and one category and application, then A2
        /// with empty lists.
        /// </summary>
        protected List<MonitorAgent> Query(DynamicParameters p, String procedureName) {
            MonitorAgent current = null;
            Resource currentResource = null;
            Category currentCategory = null;
            Application currentApplication = null;

            List<MonitorAgent> monitorAgents = new List<MonitorAgent>();
            using (SqlConnection conn = GetSqlConnection()) {
                conn.Query<MonitorAgent, Resource, Category, Application, MonitorAgent>(
                  procedureName,
                  (ma, r, c, a) => {
                      #region Calculate results
                      // A changed id starts a new agent with empty child lists. If an id appears
                      // again after another agent's rows, it becomes a second object.
                      if (current == null || current.MonitorAgentId != ma.MonitorAgentId) {
                          ma.Resources = new List<Resource>();
                          ma.Categories = new List<Category>();
                          ma.Applications = new List<Application>();

                          current = ma;
                          monitorAgents.Add(current);

                          currentResource = null;
                          currentCategory = null;
                          currentApplication = null;
                      }
                      // Resources are deduplicated by id within the agent. currentResource moves
                      // only when a new resource is added, so on a duplicate row it still points
                      // to the last resource added.
                      if (r != null && !current.Resources.Any(resource => resource.ResourceId == r.ResourceId)) {
                          currentResource = r;
                          current.Resources.Add(currentResource);
                      }
                      // A newly seen category is linked to currentResource. A category already
                      // listed only fills a missing Category, and it uses this row's own instance
                      // rather than the one in current.Categories.
                      if (c != null && !current.Categories.Any(category => category.CategoryId == c.CategoryId)) {
                          currentCategory = c;
                          if (currentResource != null) {
                              currentResource.Category = currentCategory;
                          }
                          current.Categories.Add(currentCategory);
                      }
                      else if (c != null && currentResource != null && currentResource.Category == null) {
                          currentResource.Category = c;
                      }
                      // Applications follow the same rules as categories: a new one is linked to
                      // currentResource and listed, a repeated one only fills a missing
                      // Application.
                      if (a != null && !current.Applications.Any(application => application.ApplicationId == a.ApplicationId)) {
                          currentApplication = a;
                          if (currentResource != null) {
                              currentResource.Application = currentApplication;
                          }
                          current.Applications.Add(currentApplication);
                      }
                      else if (a != null && currentResource != null && currentResource.Application == null) {
                          currentResource.Application = a;
                      }
                      #endregion

                      // Dapper's own returned sequence is discarded; the grouped monitorAgents
                      // list is what the method returns.
                      return current;
                  },
                  p,
                  splitOn: "ResourceId,CategoryId,ApplicationId",
                  commandType: CommandType.StoredProcedure);
            }

            return monitorAgents;
        }

        /// <summary>
        /// Single-type mapping, so this method never fills child lists. buffered: true reads all
        /// rows before the connection is disposed.
        /// </summary>
        protected List<MonitorAgent> Query_Basic(DynamicParameters p, String procedureName) {
            List<MonitorAgent> monitorAgents = new List<MonitorAgent>();
            using (SqlConnection conn = GetSqlConnection()) {
                monitorAgents = conn.Query<MonitorAgent>(procedureName, p, buffered: true, commandType: CommandType.StoredProcedure).ToList();
            }

            return monitorAgents;
        }
    }
}
