/*
 * Wraps the cnfg_Ports stored procedures with Dapper to count, read, insert and update Port rows.
 * Each method fills a DynamicParameters set and passes it to a procedure over a connection from
 * the inherited GetSqlConnection. Reads go through the private Query helper or the inherited
 * Count. Insert and Update run inside a TransactionScope and return the row the procedure sends
 * back. The inherited currentUser goes as @domainUser on every write.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    public class Ports : DataAccess
    {
        public Ports(string connectionString, string currentUser) : base(connectionString, currentUser)
        {

        }

        public int CountAll(bool includeDeleted, bool includeProcessed, string filter = "")
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@includeProcessed", includeProcessed);

            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter);
            }

            return Count(p, "cnfg_Ports_CountAll");
        }

        public IEnumerable<Port> SelectAll(bool includeDeleted, int numberOfItems, int page, bool includeProcessed, string filter = "", string orderBy = "")
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@includeProcessed", includeProcessed);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter);
            }

            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }

            return Query(p, "cnfg_Ports_SelectAll");
        }

        /// <summary>
        /// Obsolete with error set to true, so any call to it fails to compile. It only forwards to
        /// SelectById.
        /// </summary>
        [System.Obsolete("Use SelectById", true)]
        public Port SelectByKey(int portId)
        {
            return SelectById(portId);
        }

        /// <summary>
        /// Calls cnfg_Ports_SelectByKey and returns the first row, or null when the procedure
        /// returns none.
        /// </summary>
        public Port SelectById(int portId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@portId", portId);

            return Query(p, "cnfg_Ports_SelectByKey").FirstOrDefault();
        }

        /// <summary>
        /// The procedure's first returned row replaces the argument, so a procedure that returns
        /// nothing makes this method return null rather than the Port passed in.
        /// </summary>
        public virtual Port Insert(Port port)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@name", port.Name);
            p.Add("@description", port.Description);
            p.Add("@data",port.Data, DbType.Binary);
            p.Add("@version", port.Version);
            p.Add("@sourceCustomer", port.SourceCustomer);
            p.Add("@sourceEnvironment", port.SourceEnvironment);
            p.Add("@domainUser", currentUser);

            // Required joins an ambient transaction if one exists and otherwise starts one, and
            // the connection opened inside enlists in it. Complete must run before the scope is
            // disposed, or the work is rolled back.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                using (SqlConnection conn = GetSqlConnection())
                {
                    port = conn.Query<Port>("cnfg_Ports_Insert", p, commandType: CommandType.StoredProcedure).FirstOrDefault();
                }
                scope.Complete();
            }
            return port;
        }

        /// <summary>
        /// Only PortId, IsDeleted and IsProcessed are sent, so no other Port field changes here.
        /// PortId.Value throws if PortId has no value.
        /// </summary>
        public virtual Port Update(Port port)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@portId", port.PortId.Value);
            p.Add("@isDeleted", port.IsDeleted);
            p.Add("@isProcessed", port.IsProcessed);
            p.Add("@domainUser", currentUser);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                using (SqlConnection conn = GetSqlConnection())
                {
                    port = conn.Query<Port>("cnfg_Ports_Update", p, commandType: CommandType.StoredProcedure).FirstOrDefault();
                }
                scope.Complete();
            }
            return port;
        }

        /// <summary>
        /// Returning from inside the using works because Dapper's Query buffers rows by default, so
        /// they are all read before the connection is disposed.
        /// </summary>
        private IEnumerable<Port> Query(DynamicParameters p, string procedureName)
        {
            using (SqlConnection conn = GetSqlConnection())
            {
                return conn.Query<Port>(procedureName, p, commandType: CommandType.StoredProcedure);
            }
        }
    }
}
