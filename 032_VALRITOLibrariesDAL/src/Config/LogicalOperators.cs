/*
 * Loads all logical operators from a stored procedure with Dapper; an empty user name is passed to
 * the base.
 */
using System.Collections.Generic;
using System.Linq;

using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;

using Dapper;


namespace VALRITO.Libraries.DAL.Config
{
    public class LogicalOperators : DataAccess
    {
        public LogicalOperators(string connectionString)
            : base(connectionString, string.Empty)
        { }


        public IList<LogicalOperator> SelectAll()
        {
            return Query().ToList();
        }

        protected IEnumerable<LogicalOperator> Query(Dapper.DynamicParameters p = null, string procedureName = "cnfg_LogicalOperators_SelectAll")
        {
            // Dapper buffers results by default, so the rows are read before the connection is
            // disposed even though no ToList runs here.
            using (var sqlConnection = GetSqlConnection())
                return sqlConnection.Query<LogicalOperator>(procedureName, p, commandType: System.Data.CommandType.StoredProcedure);
        }
    }
}
