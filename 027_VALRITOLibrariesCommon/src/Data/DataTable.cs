using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Common.Data
{
    public static class DataTable
    {
        /// <summary>
        /// True when the table exists and holds at least one row.
        /// </summary>
        public static bool HasData(System.Data.DataTable table)
        {
            return table != null && table.Rows.Count > 0;
        }

        /// <summary>
        /// The number of rows, 0 for a missing table.
        /// </summary>
        public static int CountRows(System.Data.DataTable table)
        {
            return table?.Rows.Count ?? 0;
        }
    }

    public static class DataSet
    {
        /// <summary>
        /// True when the set exists and one of its tables holds a row.
        /// </summary>
        public static bool HasData(System.Data.DataSet set)
        {
            return set != null && set.Tables.Cast<System.Data.DataTable>().Any(DataTable.HasData);
        }
    }

    public static class DataDictionary
    {
        /// <summary>
        /// The value under the key as text, or null when the dictionary, the key or the value is
        /// missing.
        /// </summary>
        public static string GetStringValueFromDictionary(IDictionary<string, object> dictionary, string key)
        {
            return dictionary != null && dictionary.TryGetValue(key, out var value) ? value?.ToString() : null;
        }
    }
}
