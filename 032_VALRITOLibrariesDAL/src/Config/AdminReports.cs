using System.Collections.Generic;
using System.Data;
using Dapper;
using Microsoft.Data.SqlClient;
using VALRITO.Libraries.DAL.Base;

namespace VALRITO.Libraries.DAL.Config
{
    /// <summary>
    /// Database administration reports, one stored procedure each. Every report takes the target
    /// server and database names (as <c>cnfg_Admin_Report</c> does) and returns its rows as dynamic.
    /// </summary>
    public class AdminReports : DataAccess
    {
        public AdminReports(string connectionString, string currentUser) : base(connectionString, currentUser) { }

        public IEnumerable<dynamic> Indexes_Not_In_Index_FileGroup(string server, string database) => Report("cnfg_AdminReports_Indexes_Not_In_Index_FileGroup", server, database);

        public IEnumerable<dynamic> Indexes_With_Fragmentation_Gt_10(string server, string database) => Report("cnfg_AdminReports_Indexes_With_Fragmentation_Gt_10", server, database);

        public IEnumerable<dynamic> Last_Backup_Taken(string server, string database) => Report("cnfg_AdminReports_Last_Backup_Taken", server, database);

        public IEnumerable<dynamic> Most_Blocked_Queries(string server, string database) => Report("cnfg_AdminReports_Most_Blocked_Queries", server, database);

        public IEnumerable<dynamic> Most_Expensive_Queries(string server, string database) => Report("cnfg_AdminReports_Most_Expensive_Queries", server, database);

        public IEnumerable<dynamic> Server_Resources(string server, string database) => Report("cnfg_AdminReports_Server_Resources", server, database);

        public IEnumerable<dynamic> Unused_Indexes(string server, string database) => Report("cnfg_AdminReports_Unused_Indexes", server, database);

        public IEnumerable<dynamic> System_Properties(string server, string database) => Report("cnfg_AdminReports_System_Properties", server, database);

        /// <summary>
        /// Runs one report procedure with the report timeout; rows are buffered, so they can be read
        /// after the connection is closed.
        /// </summary>
        private IEnumerable<dynamic> Report(string procedureName, string server, string database)
        {
            var p = new DynamicParameters();
            p.Add("@server", server);
            p.Add("@database", database);
            using (SqlConnection conn = GetSqlConnection())
                return conn.Query(procedureName, p, null, true, 300, CommandType.StoredProcedure);
        }
    }
}
