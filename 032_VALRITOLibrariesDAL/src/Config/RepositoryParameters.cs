/*
 * Reads and writes RepositoryParameter rows (key, value, data type, description) through the
 * cnfg_RepositoryParameters stored procedures. Insert and Update share one parameter builder that
 * adds the inherited currentUser and a caller-supplied correlation id, and Update adds the row id
 * on top. Calls that return rows go through the private Query helper, while Delete uses the
 * inherited Execute.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;
using Newtonsoft.Json;
using VALRITO.Libraries.Model.Config.Interfaces;
using System.Data.Common;

namespace VALRITO.Libraries.DAL.Config
{
    public class RepositoryParameters : DataAccess
    {
        public RepositoryParameters(string connectionString, string currentUser) : base(connectionString, currentUser)
        {

        }

        /// <summary>
        /// Sends no parameters and copies the whole result into a list.
        /// </summary>
        public List<RepositoryParameter> SelectAll()
        {
            DynamicParameters p = new DynamicParameters();

            return Query(p, "cnfg_RepositoryParameters_SelectAll").ToList();
        }

        /// <summary>
        /// SingleOrDefault returns null when there is no row and throws if the procedure returns
        /// more than one.
        /// </summary>
        public RepositoryParameter SelectById(int repositoryParameterId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@repositoryParameterId", repositoryParameterId);

            return Query(p, "cnfg_RepositoryParameters_SelectById").SingleOrDefault();
        }

        /// <summary>
        /// Keeps the same single-row rule as SelectById, keyed by the string key.
        /// </summary>
        public RepositoryParameter SelectByKey(string key)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@key", key);

            return Query(p, "cnfg_RepositoryParameters_SelectByKey").SingleOrDefault();
        }

        /// <summary>
        /// Returns the row the procedure gives back, or null when it returns none, and leaves the
        /// argument unchanged.
        /// </summary>
        public RepositoryParameter Insert(RepositoryParameter repositoryParameter, Guid correlationId)
        {
            DynamicParameters p = CreateDefaultInsertUpdateParameters(repositoryParameter, correlationId);

            return Query(p, "cnfg_RepositoryParameters_Insert").SingleOrDefault();
        }

        public RepositoryParameter Update(RepositoryParameter repositoryParameter, Guid correlationId)
        {
            DynamicParameters p = CreateDefaultInsertUpdateParameters(repositoryParameter, correlationId);
            p.Add("@repositoryParameterId", repositoryParameter.RepositoryParameterId);

            return Query(p, "cnfg_RepositoryParameters_Update").SingleOrDefault();
        }

        /// <summary>
        /// Sends only the id and the current user, and ignores every other field of the argument.
        /// </summary>
        public void Delete(RepositoryParameter repositoryParameter)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@repositoryParameterId", repositoryParameter.RepositoryParameterId);
            p.Add("@domainUser", currentUser);

            Execute(p, "cnfg_RepositoryParameters_Delete");
        }

        /// <summary>
        /// Insert and Update both use this, so they send the same six parameters.
        /// </summary>
        private DynamicParameters CreateDefaultInsertUpdateParameters(RepositoryParameter repositoryParameter, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@key", repositoryParameter.Key);
            p.Add("@value", repositoryParameter.Value);
            p.Add("@dataType", repositoryParameter.DataType);
            p.Add("@description", repositoryParameter.Description);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            return p;
        }

        /// <summary>
        /// Dapper buffers rows by default, so they are read before the connection is disposed.
        /// </summary>
        private IEnumerable<RepositoryParameter> Query(DynamicParameters p, string procedureName)
        {
            using (SqlConnection conn = GetSqlConnection())
            {
                return conn.Query<RepositoryParameter>(procedureName, p, commandType: CommandType.StoredProcedure);
            }
        }
    }
}
