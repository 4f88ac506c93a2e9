/*
 * Fetches one ResourceDetail by id from cnfg_ResourceDetails_SelectById, returning the first row
 * or null when none comes back.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VALRITO.Libraries.DAL.Config
{
    public class ResourceDetails : DataAccess
    {
        public ResourceDetails(string connectionString, string currentUser) : base(connectionString, currentUser)
        {

        }

        public ResourceDetail SelectById(int resourceDetailId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@resourceDetailId", resourceDetailId);

            return Query(p, "cnfg_ResourceDetails_SelectById").FirstOrDefault();
        }

        /// <summary>
        /// Dapper's default buffering reads every row before the using disposes the connection.
        /// </summary>
        private IEnumerable<ResourceDetail> Query(DynamicParameters p, string procedureName)
        {
            using (SqlConnection conn = GetSqlConnection())
            {
                return conn.Query<ResourceDetail>(procedureName, p, commandType: CommandType.StoredProcedure);
            }
        }
    }
}
