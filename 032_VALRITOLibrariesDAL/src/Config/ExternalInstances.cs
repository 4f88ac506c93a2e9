/*
 * Stored-procedure data access for external instance records, built on the DataAccess base, which
 * supplies the connection, the current user and the Count and Execute helpers. Reads go through
 * the private Query helper, which opens a connection, runs the named procedure with Dapper and
 * returns typed rows. Insert and Update each run their write procedure inside a TransactionScope
 * and, when a row comes back, re-read the full record with SelectById inside the same scope.
 * Delete runs its procedure in a transaction too, and every write passes the current user and the
 * caller's correlation id.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    /// <summary>
    /// Data access for ExternalInstances
    /// </summary>
    public class ExternalInstances : DataAccess
    {
        public ExternalInstances(string connectionString, string currentUser)
            : base(connectionString, currentUser) { }

        /// <summary>
        /// Returns every record without paging, passing includeDeleted straight to the procedure.
        /// </summary>
        public IList<ExternalInstance> SelectAll(bool includeDeleted)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);

            return Query(p, "cnfg_ExternalInstances_SelectAll").ToList<ExternalInstance>();
        }

        public IList<ExternalInstance> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            // An empty filter is left out so the procedure's default applies; a filter of only
            // spaces is still sent as @s, while orderBy is dropped when blank or whitespace.
            if (!string.IsNullOrEmpty(filter)) { p.Add("@s", filter); }
            if (!string.IsNullOrWhiteSpace(orderBy)) { p.Add("@orderBy", orderBy); }
            return Query(p, "cnfg_ExternalInstances_SelectAll").ToList<ExternalInstance>();
        }

        public int CountAll(bool includeDeleted, string filter = "")
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);
            if (!string.IsNullOrEmpty(filter)) { p.Add("@s", filter); }

            return Count(p, "cnfg_ExternalInstances_CountAll");
        }

        /// <summary>
        /// Sends every field, including IsDeleted, with the current user; when the procedure
        /// returns a row, its id is copied and the record re-read, otherwise the passed object
        /// comes back unchanged.
        /// </summary>
        public ExternalInstance Update(ExternalInstance externalInstance, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@externalInstanceId", externalInstance.ExternalInstanceId);
            p.Add("@name", externalInstance.Name);
            p.Add("@description", externalInstance.Description);
            p.Add("@uri", externalInstance.URI);
            p.Add("@isDeleted", externalInstance.IsDeleted);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            // Required joins any ambient transaction, and nothing commits unless Complete is
            // reached, so the write and the re-read succeed or fail together.
            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required))
            {
                ExternalInstance record = Query(p, "cnfg_ExternalInstances_Update").FirstOrDefault();
                if (record != null)
                {
                    externalInstance.ExternalInstanceId = record.ExternalInstanceId;
                    var id = externalInstance.ExternalInstanceId;
                    // id.Value throws if the returned row carried no id.
                    externalInstance = SelectById(id.Value);
                }
                ts.Complete();
            }

            return externalInstance;
        }

        /// <summary>
        /// No id or IsDeleted is sent; the new id comes from the row the procedure returns.
        /// </summary>
        public ExternalInstance Insert(ExternalInstance externalInstance, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@name", externalInstance.Name);
            p.Add("@description", externalInstance.Description);
            p.Add("@uri", externalInstance.URI);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required))
            {
                ExternalInstance record = this.Query(p, "cnfg_ExternalInstances_Insert").FirstOrDefault();
                if (record != null)
                {
                    externalInstance.ExternalInstanceId = record.ExternalInstanceId;
                    var id = record.ExternalInstanceId;
                    externalInstance = SelectById(id.Value);
                }
                ts.Complete();
            }

            return externalInstance;
        }

        /// <summary>
        /// Marked as an error, so any call fails to compile; a null id would also throw on Value.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public ExternalInstance SelectByKey(int? externalInstanceId)
        {
            return SelectById(externalInstanceId.Value);
        }

        public ExternalInstance SelectById(int externalInstanceId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@externalInstanceId", externalInstanceId);

            // SingleOrDefault throws if the procedure returns more than one row, where the name
            // lookup in other classes takes the first.
            return this.Query(p, "cnfg_ExternalInstances_SelectByKey").SingleOrDefault();
        }

        public ExternalInstance SelectByName(string name)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@name", name);

            return Query(p, "cnfg_ExternalInstances_SelectByName").SingleOrDefault();
        }

        public void Delete(ExternalInstance externalInstance, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            // The instance must already have an id; Value throws when ExternalInstanceId is null.
            p.Add("@externalInstanceId", externalInstance.ExternalInstanceId.Value);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required))
            {
                this.Execute(p, "cnfg_ExternalInstances_Delete");
                ts.Complete();
            }
        }

        /// <summary>
        /// General Purpose Query Method
        /// </summary>
        /// <param name="p">dynamic parameters</param>
        /// <param name="procedureName">stored procedure name</param>
        /// <returns>IENumerable<>ExternalInstances/></returns>
        private IEnumerable<ExternalInstance> Query(DynamicParameters p, string procedureName)
        {
            // Dapper buffers results by default, so the rows are read before the connection is
            // disposed when the using ends.
            using (SqlConnection conn = this.GetSqlConnection())
            {
                var result = conn.Query<ExternalInstance>(procedureName, p, commandType: CommandType.StoredProcedure);
                return result;
            }
        }
    }
}
