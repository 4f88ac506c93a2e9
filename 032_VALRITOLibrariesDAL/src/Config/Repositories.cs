/*
 * Looks up Repository rows by id or by name through the cnfg_Repositories stored procedures. Each
 * call builds a DynamicParameters set and takes the first row returned by the private Query
 * helper.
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
    public class Repositories : DataAccess
    {
        public Repositories(string connectionString, string currentUser) : base(connectionString, currentUser)
        {

        }

        /// <summary>
        /// Obsolete as a compile error, and it only forwards to SelectById.
        /// </summary>
        [System.Obsolete("Use SelectById", true)]
        public Repository SelectByKey(int repositoryId)
        {
            return SelectById(repositoryId);
        }

        /// <summary>
        /// Returns null when no row matches, and only the first row when several come back.
        /// </summary>
        public Repository SelectById(int repositoryId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@repositoryId", repositoryId);

            return Query(p, "cnfg_Repositories_SelectByKey").FirstOrDefault();
        }

        /// <summary>
        /// Follows the same rule as SelectById, with the name passed to the procedure unchanged.
        /// </summary>
        public Repository SelectByName(string name)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@name", name);

            return Query(p, "cnfg_Repositories_SelectByName").FirstOrDefault();
        }

        private IEnumerable<Repository> Query(DynamicParameters p, string procedureName)
        {
            using (SqlConnection conn = GetSqlConnection())
            {
                return conn.Query<Repository>(procedureName, p, commandType: CommandType.StoredProcedure);
            }
        }
    }
}
