/*
 * Reads a string column by index, returning null for a database NULL, where GetString alone would
 * throw.
 */
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.Utils.Extensions
{
    public static class SqlDataReaderExtension
    {
        public static string GetNullOrString(this SqlDataReader reader, int colIndex)
        {
            if (!reader.IsDBNull(colIndex))
            {
                return reader.GetString(colIndex);
            }

            return null;
        }
    }
}
