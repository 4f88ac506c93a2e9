/*
 * Reads and writes system parameters through stored procedures, each call running on its own
 * connection. Insert and Update build the same set of values with one helper, and Update adds the
 * id. Reads that return one item use SingleOrDefault, so they give null when no row matches and
 * throw when more than one row comes back.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VALRITO.Libraries.DAL.Config
{
    public class SystemParameters : DataAccess
    {
        public SystemParameters(string connectionString, String currentUser)
          : base(connectionString, currentUser)
        {
        }

        public IList<SystemParameter> SelectAll()
        {
            var p = new DynamicParameters();

            return this.Query(p, "cnfg_SystemParameters_SelectAll").ToList<SystemParameter>();
        }

        public SystemParameter SelectById(int systemParameterId)
        {
            var p = new DynamicParameters();

            p.Add("@systemParameterId", systemParameterId);

            return this.Query(p, "cnfg_SystemParameters_SelectById").SingleOrDefault();
        }

        public SystemParameter SelectByKey(string key)
        {
            var p = new DynamicParameters();

            p.Add("@key", key);

            return this.Query(p, "cnfg_SystemParameters_SelectByKey").SingleOrDefault();
        }

        public SystemParameter Insert(SystemParameter systemParameter, Guid correlationId)
        {
            var p = CreateDefaultInsertUpdateParameters(systemParameter, correlationId);

            return this.Query(p, "cnfg_SystemParameters_Insert").SingleOrDefault();
        }

        /// <summary>
        /// Sends the same values as Insert plus the id, and returns the row the update procedure
        /// gives back.
        /// </summary>
        public SystemParameter Update(SystemParameter systemParameter, Guid correlationId)
        {
            var p = CreateDefaultInsertUpdateParameters(systemParameter, correlationId);

            p.Add("@systemParameterId", systemParameter.SystemParameterId);

            return this.Query(p, "cnfg_SystemParameters_Update").SingleOrDefault();
        }

        /// <summary>
        /// Uses Execute from the base class, so no row is read back.
        /// </summary>
        public void Delete(SystemParameter systemParameter, Guid correlationId)
        {
            var p = new DynamicParameters();

            p.Add("@systemParameterId", systemParameter.SystemParameterId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            this.Execute(p, "cnfg_SystemParameters_Delete");
        }

        /// <summary>
        /// Reads the fields through the Parameter type and adds the current user and correlation
        /// id, which Insert and Update both send.
        /// </summary>
        private DynamicParameters CreateDefaultInsertUpdateParameters(SystemParameter systemParameter, Guid correlationId)
        {
            var p = new DynamicParameters();

            p.Add("@key", ((Parameter)systemParameter).Key);
            p.Add("@value", ((Parameter)systemParameter).Value);
            p.Add("@dataType", ((Parameter)systemParameter).DataType);
            p.Add("@description", ((Parameter)systemParameter).Description);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            return p;
        }

        private IEnumerable<SystemParameter> Query(DynamicParameters p, string procedureName)
        {
            using (SqlConnection con = GetSqlConnection())
            {
                // With buffered set to true, Dapper reads every row into a list before returning,
                // so the results stay usable after the connection is disposed at the end of the
                // using block.
                return con.Query<SystemParameter>(procedureName, p, null, true, null, CommandType.StoredProcedure);
            }
        }
    }
}
