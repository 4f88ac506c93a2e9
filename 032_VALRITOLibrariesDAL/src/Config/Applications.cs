/*
 * Reads and writes Application records through stored procedures using Dapper, mapping each result
 * row to an Application with an optional MonitorAgent. Read methods build DynamicParameters and
 * pass them to the shared Query helper. That helper opens a connection from the base class, splits
 * each row at MonitorAgentId and merges consecutive rows with the same ApplicationId into one
 * object. Counts go through the base Count method. Writes run their procedure inside a
 * TransactionScope and pass currentUser and a caller-supplied correlation id. Optional parameters
 * are added only when they have content, so otherwise the procedures receive them as absent.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    public class Applications : DataAccess
    {
        public Applications(string connectionString, string currentUser) :
            base(connectionString, currentUser)
        {
        }
        public IList<Application> SelectAll(bool includeDeleted)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            return Query(p, "cnfg_Applications_SelectAll").ToList();
        }

        /// <summary>
        /// Paged variant. An empty or null filter is skipped, but a whitespace-only filter is still
        /// sent, because filter is checked with IsNullOrEmpty. monitorAgentIds and orderBy are
        /// skipped when null or whitespace.
        /// </summary>
        public IList<Application> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string monitorAgentIds = "", string orderBy = "")
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            if (!string.IsNullOrEmpty(filter)) p.Add("@filter", filter);
            if (!string.IsNullOrWhiteSpace(monitorAgentIds)) p.Add("@monitorAgentIds", monitorAgentIds);
            if (!string.IsNullOrWhiteSpace(orderBy)) p.Add("@orderBy", orderBy);
            return Query(p, "cnfg_Applications_SelectAll").ToList();
        }

        /// <summary>
        /// Uses the same presence rules for filter and monitorAgentIds as the paged SelectAll, so
        /// both are called with the same optional arguments.
        /// </summary>
        public int CountAll(bool includeDeleted, string filter = "", string monitorAgentIds = "")
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            if (!string.IsNullOrEmpty(filter)) p.Add("@filter", filter);
            if (!string.IsNullOrWhiteSpace(monitorAgentIds)) p.Add("@monitorAgentIds", monitorAgentIds);
            return Count(p, "cnfg_Applications_CountAll");
        }

        /// <summary>
        /// Passing true to Obsolete makes any call to this method a compile error; it only forwards
        /// to SelectById.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public Application SelectByKey(int applicationId)
        {
            return SelectById(applicationId);
        }

        public Application SelectById(int applicationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@applicationId", applicationId);
            // FirstOrDefault returns null when no row matches the id.
            return Query(p, "cnfg_Applications_SelectByKey").FirstOrDefault();
        }
        public Application SelectByName(string name)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@name", name);
            return Query(p, "cnfg_Applications_SelectByName").FirstOrDefault();
        }

        public IList<Application> SelectByMonitorAgentId(int sourceId, bool includeDeleted)
        {
            DynamicParameters p = new DynamicParameters();
            // The sourceId argument is sent under the name @monitorAgentId.
            p.Add("@monitorAgentId", sourceId);
            p.Add("@includeDeleted", includeDeleted);
            return Query(p, "cnfg_Applications_SelectByMonitorAgentId").ToList();
        }

        public IList<Application> SelectAllByMessageViewId(int messageViewId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@messageViewid", messageViewId);
            return Query(p, "cnfg_Applications_SelectByMessageViewId").ToList();
        }

        public List<Application> SelectAllByArticleId(int articleId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@articleId", articleId);
            // Query already builds a List, so the result is returned without a ToList copy.
            return Query(p, "cnfg_Applications_SelectByArticleId");
        }

        public IList<Application> SelectAllRelatedByMessageViewId(int messageViewId, int numberOfItems, int page, string filter = "", string orderBy = null, int[] sourceIds = null)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@messageViewid", messageViewId);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            // Unlike the SelectAll overloads, filter is always sent here, even when empty; orderBy
            // is still omitted when null or whitespace.
            p.Add("@filter", filter);
            if (!string.IsNullOrWhiteSpace(orderBy)) p.Add("@orderBy", orderBy);
            // A null sourceIds becomes an empty list, so the table parameter is always supplied.
            p.AddIntTable((sourceIds ?? new int[0]).ToList(), "sourceIds");
            return Query(p, "cnfg_Applications_SelectAllRelatedByMessageViewId").ToList();
        }

        public int CountAllRelatedByMessageViewId(int messageViewId, string filter = "", int? sourceId = null)
        {
            // Wraps a single id into a one-element array; a null id stays null, and the array
            // overload then sends an empty table.
            return CountAllRelatedByMessageViewId(messageViewId, filter, sourceId == null ? null : new int[] { (int)sourceId });
        }

        public int CountAllRelatedByMessageViewId(int messageViewId, string filter = "", int[] sourceIds = null)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@messageViewId", messageViewId);
            p.Add("@filter", filter);
            p.AddIntTable((sourceIds ?? new int[0]).ToList(), "sourceIds");
            return Count(p, "cnfg_Applications_CountAllRelatedByMessageViewId");
        }

        /// <summary>
        /// Only ApplicationId is read from the argument. If Execute throws, the scope is disposed
        /// without Complete and the transaction does not commit.
        /// </summary>
        public virtual void Delete(Application application, Guid correlationId)
        {
            using (SqlConnection cn = GetSqlConnection())
            {
                DynamicParameters p = new DynamicParameters();
                p.Add("@applicationId", application.ApplicationId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required))
                {
                    cn.Execute("cnfg_Applications_Delete", p, commandType: CommandType.StoredProcedure);
                    ts.Complete();
                }
            }
        }

        public Application Update(Application application, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@applicationId", application.ApplicationId);
            p.Add("@name", application.Name);
            p.Add("@description", application.Description);
            p.Add("@website", application.WebSite);
            // MonitorAgent must be set on the argument, or this line throws a
            // NullReferenceException before any database call.
            p.Add("@monitorAgentId", application.MonitorAgent.MonitorAgentId);
            p.Add("@isDeleted", application.IsDeleted);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required))
            {
                // The local variable is replaced by the row the procedure returns, so the caller
                // gets the database's version of the record. If no row comes back, the result is
                // null.
                application = Query(p, "cnfg_Applications_Update").FirstOrDefault();
                ts.Complete();
            }

            return application;
        }

        /// <summary>
        /// No ApplicationId is sent. Whatever the procedure returns is mapped through Query and
        /// replaces the argument as the return value.
        /// </summary>
        public Application Insert(Application application, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@name", application.Name);
            p.Add("@description", application.Description);
            p.Add("@website", application.WebSite);
            p.Add("@monitorAgentId", application.MonitorAgent.MonitorAgentId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required))
            {
                application = Query(p, "cnfg_Applications_Insert").FirstOrDefault();
                ts.Complete();
            }

            return application;
        }
        /// <summary>
        /// The -1 defaults for numberOfItems and page are sent unchanged; the procedure decides
        /// what they mean. This method uses the base QueryLight instead of the local Query, so no
        /// MonitorAgent splitting or row merging happens here.
        /// </summary>
        public List<Application> SelectByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems = -1, int page = -1, string filter = "")
        {
            DynamicParameters p = new DynamicParameters();

            p.AddIdTable(serviceIds, "@serviceIds");
            p.AddIdTable(contractIds, "@contractIds");

            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            if (!string.IsNullOrWhiteSpace(filter)) p.Add("@filter", filter);

            return QueryLight<Application>(p, "cnfg_Applications_SelectByServiceIdsOrContractIds");
        }

        /// <summary>
        /// Dapper calls the lambda once per row, and columns from MonitorAgentId onward become the
        /// MonitorAgent. The results are gathered in the applications list instead of the Query
        /// return value. Merging only looks at the previous row. For example, ids 5,5,7 give two
        /// applications, while 5,7,5 give three, with 5 appearing twice.
        /// </summary>
        protected List<Application> Query(DynamicParameters p, string procedureName)
        {
            Application current = null;
            List<Application> applications = new List<Application>();
            using (SqlConnection cn = GetSqlConnection())
            {
                cn.Query<Application, MonitorAgent, Application>(procedureName, (a, s) =>
                {
                    if (current == null || current.ApplicationId != a.ApplicationId)
                    {
                        applications.Add(a);
                        current = a;
                    }
                    // When a later row for the same application carries a MonitorAgent, it
                    // overwrites the earlier one, so the last non-null agent wins. A null
                    // MonitorAgent never clears one already set.
                    if (s != null) current.MonitorAgent = s;
                    return current;
                }, p, splitOn: "MonitorAgentId", commandType: CommandType.StoredProcedure);
            }

            return applications;
        }
    }
}
