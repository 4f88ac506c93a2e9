/*
 * Provides list, count, lookup, insert, update, delete and restore operations for BPM records
 * through stored procedures. It relies on inherited DataAccess helpers to build paging and filter
 * parameters and to run the queries. Insert and Update run their procedure inside a
 * TransactionScope and then return a fresh copy of the row via SelectById. Delete and Restore call
 * Execute directly without opening a scope.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using VALRITO.Libraries.DAL.Base;
using Dapper;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using System.Transactions;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.DAL.Config
{
    public class BPMs : DataAccess
    {
        public BPMs(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// The paging arguments default to -1 and are forwarded unchanged, together with the filter
        /// and order, to GetDefaultParameters.
        /// </summary>
        public List<BPM> SelectAll(bool includeDeleted, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = null)
        {
            DynamicParameters p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

            return this.QueryLight<BPM>(p, "cnfg_BPMs_SelectAll");
        }

        public int CountAll(bool includeDeleted, string filter = "", string orderBy = null)
        {
            DynamicParameters p = GetDefaultCountParameters(includeDeleted, filter, orderBy);

            return Count(p, "cnfg_BPMs_CountAll");
        }

        public BPM SelectById(int bpmId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@bpmId", bpmId);

            // FirstOrDefault yields null when no row has this id. SelectByName works the same way
            // for a name.
            return QueryLight<BPM>(p, "cnfg_BPMs_SelectById").FirstOrDefault();
        }

        public BPM SelectByName(string name)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@name", name);

            return QueryLight<BPM>(p, "cnfg_BPMs_SelectByName").FirstOrDefault();
        }

        public BPM Insert(BPM bpm, Guid correlationId)
        {
            // The third argument is false here and true in Update. @jsonData is added separately,
            // outside the shared parameter builder.
            DynamicParameters p = GetDefaultInsertUpdateParameters(bpm, correlationId, false);

            p.Add("@jsonData", bpm.JsonData);

            BPM ret;

            using (TransactionScope tran = new TransactionScope(TransactionScopeOption.Required))
            {
                // Single requires exactly one returned row. Only its BPMId is used.
                ret = QueryLight<BPM>(p, "cnfg_BPMs_Insert").Single();
                tran.Complete();
            }

            // The new id is read from the insert result and re-fetched after the scope is
            // disposed. Calling .Value throws if the procedure returned a null id.
            return SelectById(ret.BPMId.Value);
        }

        public BPM Update(BPM bpm, Guid correlationId)
        {
            DynamicParameters p = GetDefaultInsertUpdateParameters(bpm, correlationId, true);

            p.Add("@bpmId", bpm.BPMId);

            p.Add("@jsonData", bpm.JsonData);

            using (TransactionScope tran = new TransactionScope(TransactionScopeOption.Required))
            {
                QueryLight<BPM>(p, "cnfg_BPMs_Update").Single();
                tran.Complete();
            }

            // The result of the update procedure is discarded, and the returned object comes from
            // a separate read by id.
            return SelectById(bpm.BPMId.Value);
        }

        public void Delete(int bpmId, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@bpmId", bpmId);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            // No TransactionScope is opened here, so the procedure runs in any ambient transaction
            // or on its own.
            Execute(p, "cnfg_BPMs_Delete");
        }

        public void Restore(int bpmId, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@bpmId", bpmId);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            // Restore takes the same three parameters as Delete and differs only in the procedure
            // it calls.
            Execute(p, "cnfg_BPMs_Restore");
        }
    }
}
