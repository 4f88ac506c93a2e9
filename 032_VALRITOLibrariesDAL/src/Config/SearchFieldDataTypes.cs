using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.DAL.Config
{
    /// <summary>
    /// DAL for a SearchFieldDataType.
    /// </summary>
    public class SearchFieldDataTypes : DataAccess
    {
        /// <param name="connectionString">Connection string of the database to act upon.</param>
        /// <param name="currentUser">User currently interacting with GSIP - required for logging.</param>
        public SearchFieldDataTypes(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Gets all SearchFieldDataTypes.
        /// </summary>
        public IList<SearchFieldDataType> SelectAll()
        {
            using (SqlConnection cn = GetSqlConnection())
            {
                // Dapper runs this name as text; it executes only because a lone identifier is
                // treated by SQL Server as a procedure call, so adding parameters would need
                // CommandType.StoredProcedure.
                return cn.Query<SearchFieldDataType>("cnfg_SearchFieldDataTypes_SelectAll").ToList();
            }
        }
    }
}
