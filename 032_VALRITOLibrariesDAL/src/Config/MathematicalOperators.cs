/*
 * Reads mathematical operator records from SQL Server through stored procedures with Dapper,
 * either all of them or only those for one search field data type. Both public selects build their
 * parameters, or pass null when there are none, and hand them to the shared Query helper. Query
 * runs the named procedure on a connection from the base class and returns a fully read list.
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
    public class MathematicalOperators : DataAccess
    {
        public MathematicalOperators(string connectionString) : base(connectionString, "")
        { }

        public MathematicalOperators(string connectionString, string currentUser) : base(connectionString, currentUser)
        {

        }

        public List<MathematicalOperator> SelectAll()
        {
            return this.Query(null, "cnfg_MathematicalOperators_SelectAll");
        }

        public List<MathematicalOperator> SelectAll(SearchFieldDataType searchFieldDataType)
        {
            var parameters = new DynamicParameters();
            // Only the data type's id is sent, so a null searchFieldDataType throws here before
            // any database call.
            parameters.Add("@searchFieldDataTypeId", searchFieldDataType.SearchFieldDataTypeId);

            return this.Query(parameters, "cnfg_MathematicalOperators_SelectByDataTypeKey");
        }

        protected List<MathematicalOperator> Query(DynamicParameters p, string procedureName)
        {
            using (var conn = GetSqlConnection())
            {
                return conn.Query<MathematicalOperator>(procedureName, p, commandType: CommandType.StoredProcedure, buffered: true).ToList();

            }
        }
    }
}
