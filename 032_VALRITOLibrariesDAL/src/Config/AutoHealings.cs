/*
 * Reads and writes auto-healing configuration records through SQL Server stored procedures, using
 * Dapper to map result rows to AutoHealing objects. Each method builds a DynamicParameters set and
 * passes it to the private Query helper or the inherited Count and Execute helpers. Every call
 * opens its own connection. The public write methods wrap the procedure call in a
 * TransactionScope. The internal WithoutTransaction_ variants open no scope of their own, so they
 * run inside whatever ambient transaction the caller already has. Update and Attempt re-read the
 * row with SelectById after their scope has been disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Linq;
using VALRITO.Libraries.DAL.Base;
using Dapper;
using System.Transactions;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.DAL.Config
{
    public class AutoHealings : DataAccess
    {
        public AutoHealings(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Null statusCodes and autoHealingStates lists are replaced with empty lists so that the
        /// enum-to-int projections below do not throw. The other id lists are passed to AddIdTable
        /// exactly as received.
        /// </summary>
        public int CountByResource(bool includeDeleted, string filter = "", List<MonitorStatusCode> statusCodes = null, List<int> monitorAgentIds = null, List<int> categoryIds = null, List<int> applicationIds = null, List<AutoHealingState> autoHealingStates = null, List<int> monitorViewIds = null)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);
            // A blank or whitespace filter adds no @filter parameter at all, rather than sending
            // an empty string.
            if (!string.IsNullOrWhiteSpace(filter))
            {
                p.Add("@filter", filter);
            }
            if(statusCodes == null)
            {
                statusCodes = new List<MonitorStatusCode>();
            }
            if(autoHealingStates == null)
            {
                autoHealingStates = new List<AutoHealingState>();
            }

            // Enum values are sent as their integer codes, so a list holding two status codes
            // becomes a two-row id table.
            IdArrayTableType.AddIdTable(p, statusCodes.Select(sc => (int)sc).ToList(), "statusCodes");
            IdArrayTableType.AddIdTable(p, monitorAgentIds, "monitorAgentIds");
            IdArrayTableType.AddIdTable(p, categoryIds, "categoryIds");
            IdArrayTableType.AddIdTable(p, applicationIds, "applicationIds");
            IdArrayTableType.AddIdTable(p, autoHealingStates.Select(sc => (int)sc).ToList(), "autoHealingStates");
            IdArrayTableType.AddIdTable(p, monitorViewIds, "monitorViewIds");

            return Count(p, "cnfg_AutoHealings_CountByResource");
        }

        /// <summary>
        /// Because the second Obsolete argument is true, any call to this method is a compile error
        /// rather than a warning.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public AutoHealing SelectByKey(int autoHealingId)
        {
            return this.SelectById(autoHealingId);
        }

        public virtual AutoHealing SelectById(int autoHealingId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@autoHealingId", autoHealingId);

            // The procedure name still ends in SelectByKey. FirstOrDefault returns null when no
            // row matches the id.
            return this.Query(p, "cnfg_AutoHealings_SelectByKey").FirstOrDefault();
        }

        public virtual List<AutoHealing> SelectByResourceId(int resourceId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@resourceId", resourceId);

            return this.Query(p, "cnfg_AutoHealings_SelectByResourceId");
        }

        public virtual AutoHealing Insert(AutoHealing autoHealing, Guid correlationId)
        {
            DynamicParameters p = this.CreateDefaultParameters(autoHealing, correlationId);
            AutoHealing ret;

            // With Required, the scope joins an ambient transaction or starts a new one. If Single
            // throws before Complete runs, disposing the scope rolls the work back.
            using (TransactionScope tran = new TransactionScope(TransactionScopeOption.Required))
            {
                // Single throws unless the procedure returns exactly one row.
                ret = Query(p, "cnfg_AutoHealings_Insert").Single();

                tran.Complete();
            }

            return ret;
        }

        /// <summary>
        /// No scope is opened here, so the caller's transaction alone decides whether the insert
        /// commits.
        /// </summary>
        internal AutoHealing WithoutTransaction_Insert(AutoHealing autoHealing, Guid correlationId)
        {
            DynamicParameters p = this.CreateDefaultParameters(autoHealing, correlationId);

            return Query(p, "cnfg_AutoHealings_Insert").Single();
        }

        public void Delete(AutoHealing autoHealing, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@autoHealingId", autoHealing.AutoHealingId);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            using (TransactionScope tran = new TransactionScope(TransactionScopeOption.Required))
            {
                Execute(p, "cnfg_AutoHealings_Delete");

                tran.Complete();
            }
        }

        internal void WithoutTransaction_Delete(AutoHealing autoHealing, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@autoHealingId", autoHealing.AutoHealingId);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_AutoHealings_Delete");
        }

        public AutoHealing Update(AutoHealing autoHealing, Guid correlationId)
        {
            DynamicParameters p = this.CreateDefaultParameters(autoHealing, correlationId);
            // CreateDefaultParameters does not add the key, so it is appended here to target the
            // existing row.
            p.Add("@autoHealingId", autoHealing.AutoHealingId);

            using (TransactionScope tran = new TransactionScope(TransactionScopeOption.Required))
            {

                // The returned row is discarded. Single still requires the procedure to return
                // exactly one row.
                Query(p, "cnfg_AutoHealings_Update").Single();

                tran.Complete();
            }

            // The re-read happens after the scope is disposed, so it sees committed state. Calling
            // .Value throws if AutoHealingId is null.
            return this.SelectById(autoHealing.AutoHealingId.Value);
        }

        public AutoHealing Attempt(AutoHealing autoHealing, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            
            p.Add("@autoHealingId", autoHealing.AutoHealingId);
            p.Add("@resourceId", autoHealing.ResourceId);
            p.Add("@usedAttempts", autoHealing.UsedAttempts);
            // A missing LastAttempt is replaced by a fixed UTC date, so @lastAttempt is never sent
            // as null.
            if(!autoHealing.LastAttempt.HasValue)
            {
                p.Add("@lastAttempt", new DateTime(1990, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            }
            else
            {
                p.Add("@lastAttempt", autoHealing.LastAttempt.Value);
            }
            
            p.Add("@state", autoHealing.State);
            p.Add("@resultMessage", autoHealing.ResultMessage);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            using (TransactionScope tran = new TransactionScope(TransactionScopeOption.Required))
            {
                Query(p, "cnfg_AutoHealings_Attempt").Single();

                tran.Complete();
            }
            return this.SelectById(autoHealing.AutoHealingId.Value);
        }

        /// <summary>
        /// Unlike Update, this method opens no transaction. Its final SelectById therefore runs
        /// inside the caller's transaction, if there is one.
        /// </summary>
        internal AutoHealing WithoutTransaction_Update(AutoHealing autoHealing, Guid correlationId)
        {
            DynamicParameters p = this.CreateDefaultParameters(autoHealing, correlationId);

            p.Add("@autoHealingId", autoHealing.AutoHealingId);

            Query(p, "cnfg_AutoHealings_Update").Single();

            return this.SelectById(autoHealing.AutoHealingId.Value);
        }

        private List<AutoHealing> Query(DynamicParameters p, string procedureName)
        {
            List<AutoHealing> list = new List<AutoHealing>();

            // Each call gets a fresh connection and disposes it. ToList materializes every row
            // before the connection closes.
            using (SqlConnection conn = base.GetSqlConnection())
            {
                list = conn.Query<AutoHealing>(procedureName, p, commandType: CommandType.StoredProcedure).ToList();
            }

            return list;
        }

        private DynamicParameters CreateDefaultParameters(AutoHealing autoHealing, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@resourceId", autoHealing.ResourceId);
            p.Add("@statusCode", autoHealing.StatusCode);
            p.Add("@action", autoHealing.Action);
            p.Add("@actionDisplayName", autoHealing.ActionDisplayName);
            p.Add("@attempts", autoHealing.Attempts);
            p.Add("@timeInterval", autoHealing.TimeInterval);
            p.Add("@filter", autoHealing.Filter);
            p.Add("@postponeAlerts", autoHealing.PostponeAlerts);
            // The cast makes IsActive resolve against the ConfigActiveDeletedItem type rather than
            // against AutoHealing.
            p.Add("@isActive", ((ConfigActiveDeletedItem)autoHealing).IsActive);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            return p;
        }
    }
}
