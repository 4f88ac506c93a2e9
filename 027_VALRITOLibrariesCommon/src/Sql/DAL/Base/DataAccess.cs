using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.Common.Sql.DAL.Base
{
    /// <summary>
    /// Base of the classes that talk to one SQL Server through a connection string.
    /// </summary>
    public abstract class DataAccess
    {
        protected readonly string connectionString;

        protected DataAccess(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// A new, opened connection. The caller disposes it.
        /// </summary>
        protected SqlConnection GetSqlConnection()
        {
            var sqlConnection = new SqlConnection(connectionString);
            sqlConnection.Open();
            return sqlConnection;
        }
    }
}
