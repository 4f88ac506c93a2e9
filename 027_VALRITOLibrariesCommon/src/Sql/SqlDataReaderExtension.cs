using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.Common.Sql
{
    /// <summary>
    /// Additional extension methods for the <see cref="SqlDataReader"/> class.
    /// <seealso cref="System.Data.SqlClient.SqlDataReader"/>
    /// <seealso cref="Microsoft.Data.SqlClient.SqlDataReader"/>
    /// </summary>
    public static class SqlDataReaderExtension
    {
        /// <summary>
        /// Retrieves the value at the specified column index and returns it as string, or <c>null</c> if not exists or represents <c>DBNull</c> 
        /// </summary>
        /// <param name="sqlDataReader">Instance</param>
        /// <param name="i">Column index</param>
        /// <returns>Value as string or <c>null</c>, but never <c>DBNull</c></returns>
        public static string? GetNullOrString(this SqlDataReader sqlDataReader, int i)
        {
            // IsDBNull must be checked first, because GetString throws on DBNull. A non-string
            // column still throws on GetString.
            return sqlDataReader.IsDBNull(i) ? null : sqlDataReader.GetString(i);
        }

        /// <summary>
        /// The bigint at the column index, or <c>null</c> for <c>DBNull</c>.
        /// </summary>
        public static long? GetNullableInt64(this SqlDataReader sqlDataReader, int i)
        {
            return sqlDataReader.IsDBNull(i) ? (long?)null : sqlDataReader.GetInt64(i);
        }

        /// <summary>
        /// The date and time at the column index, or <c>null</c> for <c>DBNull</c>.
        /// </summary>
        public static System.DateTime? GetNullableDateTime(this SqlDataReader sqlDataReader, int i)
        {
            return sqlDataReader.IsDBNull(i) ? (System.DateTime?)null : sqlDataReader.GetDateTime(i);
        }
    }
}
