/*
 * Reads log status codes for a log agent or by id through stored procedures, and keeps an agent's
 * stored codes in step with a new list. WithoutTransaction_InsertOrUpdate and
 * WithoutTransaction_Delete both compare the new list with the old one: the first inserts codes
 * with no old match and updates those whose data differ, the second deletes old codes missing from
 * the new list. Every write sends the current user and a correlation id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;

using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Comparers;

using Dapper;

using Audit.Core;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;


namespace VALRITO.Libraries.DAL.Config
{
    public class LogStatusCodes : DataAccess
    {
        public LogStatusCodes(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        { }

        public List<LogStatusCode> SelectByLogAgent(int logAgentId)
        {
            var p = new DynamicParameters();
            p.Add("@logAgentId", logAgentId);

            return Query(p, "cnfg_LogStatusCodes_SelectByLogAgentId");
        }

        public LogStatusCode SelectById(int logStatusCodeId)
        {
            var p = new DynamicParameters();
            p.Add("@logStatusCodeId", logStatusCodeId);

            // Yields null when the procedure returns no row; any further rows are ignored.
            return Query(p, "cnfg_LogStatusCodes_SelectById").FirstOrDefault();
        }

        internal void WithoutTransaction_InsertOrUpdate(int logAgentId, List<LogStatusCode> logStatusCodes, List<LogStatusCode> oldLogStatusCodes, Guid correlationId)
        {
            // A null new list means no change, so nothing is inserted or updated.
            if (logStatusCodes == null)
                return;

            if (oldLogStatusCodes == null)
                oldLogStatusCodes = new List<LogStatusCode>();

            var comparer = new LogStatusCode_Data_Comparer();

            foreach (var logStatusCode in logStatusCodes)
            {
                // Matches by id: an old code with a null id throws on .Value, two old codes with
                // the same id make SingleOrDefault throw, and a new code with a null id matches
                // nothing and is inserted. Example: new ids {3, null} against old {3} update code
                // 3 only if its data differ and insert the other.
                var oldLogStatusCode = oldLogStatusCodes.SingleOrDefault(lsc => lsc.LogStatusCodeId.Value == logStatusCode.LogStatusCodeId);

                if (oldLogStatusCode != null)
                {
                    if (!comparer.Equals(logStatusCode, oldLogStatusCode))
                        Update(logAgentId, logStatusCode, correlationId);
                }
                else
                    Insert(logAgentId, logStatusCode, correlationId);
            }
        }

        internal void WithoutTransaction_Delete(int logAgentId, List<LogStatusCode> logStatusCodes, List<LogStatusCode> oldLogStatusCodes, Guid correlationId)
        {
            // With no old codes there is nothing to remove. A null new list means "no change",
            // so nothing is removed.
            if (logStatusCodes == null || oldLogStatusCodes == null || oldLogStatusCodes.Count == 0)
                return;

            // Except by id keeps old codes whose id is absent from the new list. Example: old ids
            // {1, 2, 3} and new {2, 4} delete 1 and 3; 4 is left to the insert step.
            var deleted = oldLogStatusCodes.Except(logStatusCodes, new LogStatusCode_Id_Comparer()).ToList();

            foreach (var logStatusCode in deleted)
                Delete(logStatusCode, correlationId);
        }

        private LogStatusCode Insert(int logAgentId, LogStatusCode logStatusCode, Guid correlationId)
        {
            var p = CreateDefaultInsertUpdateParameters(logAgentId, logStatusCode, correlationId);

            // Single requires the procedure to return exactly one row.
            return Query(p, "cnfg_LogStatusCodes_Insert").Single();
        }

        private LogStatusCode Update(int logAgentId, LogStatusCode logStatusCode, Guid correlationId)
        {
            var p = CreateDefaultInsertUpdateParameters(logAgentId, logStatusCode, correlationId);

            // The only difference from Insert is this id, which names the row to change.
            p.Add("@logStatusCodeId", logStatusCode.LogStatusCodeId);

            logStatusCode = Query(p, "cnfg_LogStatusCodes_Update").Single();

            return logStatusCode;
        }

        private void Delete(LogStatusCode logStatusCode, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@logStatusCodeId", logStatusCode.LogStatusCodeId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_LogStatusCodes_Delete");
        }

        private DynamicParameters CreateDefaultInsertUpdateParameters(int logAgentId, LogStatusCode logStatusCode, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@logStatus", logStatusCode.LogStatus);
            p.Add("@logAgentId", logAgentId);
            p.Add("@logStatusCodeType", logStatusCode.LogStatusCodeType);
            p.Add("@description", logStatusCode.Description);
            p.Add("@url", logStatusCode.URL);
            // The cast makes IsActive resolve as declared on ConfigActiveDeletedItem.
            p.Add("@isActive", ((ConfigActiveDeletedItem)logStatusCode).IsActive);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            return p;
        }

        private List<LogStatusCode> Query(DynamicParameters p, string procedureName)
        {
            // ToList runs inside the using block, so every row is read before the connection is
            // disposed.
            using (var sqlConnection = GetSqlConnection())
                return sqlConnection.Query<LogStatusCode>(procedureName, p, commandType: System.Data.CommandType.StoredProcedure).ToList();
        }
    }
}
