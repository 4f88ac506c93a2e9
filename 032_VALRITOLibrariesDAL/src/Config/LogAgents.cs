/*
 * Reads and writes log agents through stored procedures, using Dapper to map each result row into
 * an agent with its BizTalk agent and status codes. Every read funnels through the private Query
 * helper, which folds the joined rows into one agent per LogAgentId. Insert and Update run the
 * agent procedure and the LogStatusCodes data layer inside one ambient TransactionScope, then
 * reload the agent by id. The two internal WithoutTransaction methods diff new against old agents
 * for a log view and expect the caller to supply the transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Microsoft.Data.SqlClient;
using VALRITO.Libraries;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Model.Config;
using System.Security.Policy;
using VALRITO.Libraries.Model.Config.Comparers;

namespace VALRITO.Libraries.DAL.Config
{
    public class LogAgents : Base.DataAccess
    {
        public LogAgents(string connectionString, string currentUser) : base(connectionString, currentUser) { }

        public List<LogAgent> SelectAll(bool includeDeleted)
        {
            DynamicParameters par = new DynamicParameters();
            par.Add("@includeDeleted", includeDeleted);
            return Query(par, "cnfg_LogAgents_SelectAll").ToList();
        }

        public List<LogAgent> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter, long? filterByLogAgentValueId, string orderBy = null)
        {
            DynamicParameters par = new DynamicParameters();
            par.Add("@includeDeleted", includeDeleted);
            par.Add("@numberOfItems", numberOfItems);
            par.Add("@page", page);

            // Optional filters and ordering are only added when given, so the procedure's own
            // defaults apply otherwise.
            if (!String.IsNullOrEmpty(filter))
                par.Add("@filter", filter);
            if (filterByLogAgentValueId.HasValue)
                par.Add("@filterByLogAgentValueId", filterByLogAgentValueId);
            if (!String.IsNullOrEmpty(orderBy))
                par.Add("@orderBy", orderBy);

            return Query(par, "cnfg_LogAgents_SelectAll").ToList();
        }

        public int CountAll(bool includeDeleted, string filter, long? filterByLogAgentValueId)
        {
            DynamicParameters par = new DynamicParameters();
            par.Add("@includeDeleted", includeDeleted);

            if (!String.IsNullOrEmpty(filter))
                par.Add("@filter", filter);
            if (filterByLogAgentValueId.HasValue)
                par.Add("@filterByLogAgentValueId", filterByLogAgentValueId);

            return Count(par, "cnfg_LogAgents_CountAll");
        }

        public List<LogAgent> SelectAllByLogViewId(int logViewId, bool includeDeleted)
        {
            var par = new DynamicParameters();
            par.Add("@logViewId", logViewId);
            par.Add("@includeDeleted", includeDeleted);
            return Query(par, "cnfg_LogAgents_SelectAllByLogViewId").ToList();
        }

        public LogAgent SelectByName(string name)
        {
            DynamicParameters par = new DynamicParameters();
            par.Add("@name", name);
            // SingleOrDefault yields null when no agent matches and throws if the procedure
            // returns more than one agent.
            return Query(par, "cnfg_LogAgents_SelectByName").SingleOrDefault();
        }

        public LogAgent SelectById(int logAgentId)
        {
            DynamicParameters par = new DynamicParameters();
            par.Add("@logAgentId", logAgentId);
            return Query(par, "cnfg_LogAgents_SelectById").SingleOrDefault();
        }

        public LogAgent SelectByValueId(long valueId)
        {
            var par = new DynamicParameters();
            par.Add("@logAgentValueId", valueId);
            return Query(par, "cnfg_LogAgents_SelectByValueId").SingleOrDefault();
        }

        public void Delete(LogAgent logAgent, Guid correlationId)
        {
            var par = new DynamicParameters();
            // Only the id is read from the passed agent; its other properties are ignored.
            par.Add("@logAgentId", logAgent.LogAgentId);
            par.Add("@domainUser", currentUser);
            par.Add("@correlationId", correlationId);
            Execute(par, "cnfg_LogAgents_Delete");
        }

        public void Restore(LogAgent logAgent, Guid correlationId)
        {
            var par = new DynamicParameters();
            par.Add("@logAgentId", logAgent.LogAgentId);
            par.Add("@domainUser", currentUser);
            par.Add("@correlationId", correlationId);
            Execute(par, "cnfg_LogAgents_Restore");
        }

        public LogAgent Insert(LogAgent logAgent, Guid correlationId)
        {
            // This LogStatusCodes instance opens its own connection, which enlists in the
            // TransactionScope below, so status codes commit or roll back with the agent row.
            LogStatusCodes lscDal = new LogStatusCodes(this.connectionString, this.currentUser);
            var par = GetDefaultInsertUpdateParameters(logAgent, correlationId, false);
            par.Add("@logAgentValueId", logAgent.LogAgentValueId);
            using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                // The insert procedure returns the new row, from which the generated id is copied
                // back onto the caller's object before status codes are written against it.
                LogAgent newLogAgent = Query(par, "cnfg_LogAgents_Insert").Single();
                logAgent.LogAgentId = newLogAgent.LogAgentId;
                lscDal.WithoutTransaction_InsertOrUpdate((int)logAgent.LogAgentId,
                    logAgent.LogStatusCodes,
                    null,
                    correlationId);

                // Without Complete, disposing the scope rolls back both the agent row and its
                // status codes, for example when an exception is thrown above.
                scope.Complete();
            }

            // Reloading after the scope has committed returns database state, including ids
            // assigned to status codes.
            return SelectById((int)logAgent.LogAgentId);
        }

        public LogAgent Update(LogAgent logAgent, Guid correlationId)
        {
            LogStatusCodes lscDal = new LogStatusCodes(this.connectionString, currentUser);
            var par = GetDefaultInsertUpdateParameters(logAgent, correlationId, true);
            par.Add("@logAgentValueId", logAgent.LogAgentValueId);
            par.Add("@logAgentId", logAgent.LogAgentId);
            using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                // Old codes are read inside the scope and before any change, so the delete and
                // insert-or-update calls below diff against the state just prior to this update.
                List<LogStatusCode> oldLogStatusCodes = lscDal.SelectByLogAgent((int)logAgent.LogAgentId);
                Query(par, "cnfg_LogAgents_Update").Single();
                // Deletes run before insert-or-update, both comparing the new list with the old
                // one read above.
                lscDal.WithoutTransaction_Delete((int)logAgent.LogAgentId, logAgent.LogStatusCodes, oldLogStatusCodes, correlationId);
                lscDal.WithoutTransaction_InsertOrUpdate((int)logAgent.LogAgentId, logAgent.LogStatusCodes, oldLogStatusCodes, correlationId);

                scope.Complete();
            }

            return SelectById((int)logAgent.LogAgentId);
        }

        /// <summary>
        /// Performs the delete operation over log agents in log views leveraging the Old log agents. Only to be called by the View's Database Layer
        /// </summary>
        internal void WithoutTransaction_DeleteLogAgentsInLogView(int logViewId, List<LogAgent> logAgents, List<LogAgent> oldLogAgents, Guid correlationId)
        {
            if (logAgents == null)
                logAgents = new List<LogAgent>();

            // Except with the id comparer keeps the old agents whose id is absent from the new
            // list. E.g. old ids {1,2,3} and new {2} delete links 1 and 3; a null new list deletes
            // every old link. ToList materialises the set before any procedure runs.
            foreach (LogAgent oldItem in oldLogAgents.Except(logAgents, new LogAgent_Id_Comparer()).ToList())
            {
                DynamicParameters par = new DynamicParameters();
                par.Add("@logAgentId", (int)oldItem.LogAgentId);
                par.Add("@logViewId", logViewId);
                par.Add("@domainUser", currentUser);
                par.Add("@correlationId", correlationId);
                Execute(par, "cnfg_LogAgentsInLogViews_Delete");
            }
        }

        /// <summary>
        /// Performs the insert or update operation over log agents in log views leveraging the Old log agents. Only to be called by the View's Database Layer
        /// </summary>
        internal void WithoutTransaction_InsertOrUpdateLogAgentsInLogView(int logViewId, List<LogAgent> logAgents, List<LogAgent> oldLogAgents, Guid correlationId)
        {
            // With no new agents there is nothing to insert or update; removals are handled by the
            // delete method.
            if (logAgents == null || logAgents.Count == 0)
                return;

            if (oldLogAgents == null)
                oldLogAgents = new List<LogAgent>();

            LogAgent_Id_Comparer comparerLogAgent = new LogAgent_Id_Comparer();

            foreach (LogAgent logAgent in logAgents)
            {
                DynamicParameters par = new DynamicParameters();
                par.Add("@logAgentId", logAgent.LogAgentId);
                par.Add("@logViewId", logViewId);
                par.Add("@artifactRenaming", logAgent.ArtifactRenaming);
                par.Add("@domainUser", currentUser);
                par.Add("@correlationId", correlationId);
                // Matching is by id only, so an agent whose renaming changed still counts as
                // existing.
                LogAgent oldItem = oldLogAgents.FirstOrDefault(la => comparerLogAgent.Equals(logAgent, la));

                // An agent absent from the old list gets a new link. One present whose
                // ArtifactRenaming differs per Strings.Compare is updated. One whose renaming is
                // unchanged causes no call.
                if (oldItem == null)
                {
                    Execute(par, "cnfg_LogAgentsInLogViews_Insert");
                }
                else if (!Strings.Compare(oldItem.ArtifactRenaming, logAgent.ArtifactRenaming, false))
                {
                    Execute(par, "cnfg_LogAgentsInLogViews_Update");
                }
            }
        }

        /// <summary>
        /// Relies on the procedure returning all rows for one agent consecutively; rows are grouped
        /// only by comparing with the previous row's id.
        /// </summary>
        private List<LogAgent> Query(DynamicParameters p, string procedureName)
        {
            LogAgent currentLogAgent = null;
            List<LogAgent> logAgents = new List<LogAgent>();
            using (SqlConnection cnn = GetSqlConnection())
            {
                // Dapper splits each row at BizTalkLogAgentId and LogStatusCodeId into an agent, a
                // BizTalk agent and a status code; the mapper's return values are discarded and
                // results are gathered in logAgents instead.
                cnn.Query<LogAgent, BizTalkLogAgent, LogStatusCode, LogAgent>(
                    procedureName,
                    (las, bla, lsc) =>
                    {
                        // A new id starts a new agent. E.g. rows (1,A), (1,B), (2,no code) give
                        // agent 1 with codes A and B and agent 2 with an empty list.
                        if (currentLogAgent == null || las.LogAgentId != currentLogAgent.LogAgentId)
                        {
                            las.LogStatusCodes = new List<LogStatusCode>();
                            las.BizTalkLogAgent = bla;
                            logAgents.Add(las);
                            currentLogAgent = las;
                        }

                        // lsc is null when a row carries no status code, so an agent without codes
                        // keeps an empty list rather than a null entry.
                        if (lsc != null)
                        {
                            currentLogAgent.LogStatusCodes.Add(lsc);
                        }

                        return currentLogAgent;
                    },
                    p, null, true, "BizTalkLogAgentId,LogStatusCodeId", null, System.Data.CommandType.StoredProcedure);
            }
            // The list is complete here because the query runs buffered before the connection is
            // disposed.
            return logAgents;
        }




    }
}
