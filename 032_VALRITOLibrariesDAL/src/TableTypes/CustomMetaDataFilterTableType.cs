/*
 * Turns custom metadata filters into a four-column DataTable (id, value, group, options) and
 * attaches it as a table-valued parameter. The parameter goes either to a Dapper DynamicParameters
 * bag or to a plain SqlParameter list. CreateEmpty fixes the column set, Create fills one row per
 * filter, and the two Add extensions choose between them. A null or empty filter sequence still
 * yields a parameter, carrying a zero-row table with the same columns.
 */
using System.Collections.Generic;
using System.Data;
using VALRITO.Libraries.Model.Config;
using Dapper;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.DAL.TableTypes
{
    internal static class CustomMetaDataFilterTableType
    {
        internal static DataTable CreateEmpty()
        {
            // Table-valued parameters are matched to the server type by column position, so this
            // order is the contract shared by Create and the empty case.
            return new DataTable
            {
                Columns =
                {
                    new DataColumn("CustomMetaDataId", typeof(int)),
                    new DataColumn("Value", typeof(string)),
                    new DataColumn("Group", typeof(int)),
                    new DataColumn("Options", typeof(int)),
                }
            };
        }

        internal static DataTable Create(IEnumerable<CustomMetaDataFilter> filters)
        {
            var dt = CreateEmpty();
            foreach (var filter in filters)
            {
                var row = dt.NewRow();
                row["CustomMetaDataId"] = filter.CustomMetaDataId;
                row["Value"] = filter.Value;
                row["Group"] = filter.Group;
                // Options is stored as its integer value because the column is typed int.
                row["Options"] = (int)filter.Options;
                dt.Rows.Add(row);
            }
            return dt;

        }

        internal static void AddCustomMetaDataFilters(this DynamicParameters p,
            IEnumerable<CustomMetaDataFilter> filters, string name = "customMetaDataFilters")
        {
            if (filters != null && filters.Count() > 0)
            {
                p.Add("@" + name, CustomMetaDataFilterTableType.Create(filters.ToList()), DbType.Object);
            }
            else
            {
                p.Add("@" + name, CustomMetaDataFilterTableType.CreateEmpty(), DbType.Object);
            }
        }

        /// <summary>
        /// Builds the same table as the Dapper overload but marks the parameter Structured, the
        /// ADO.NET flag for table-valued input; the @ prefix is added here as well, so callers pass
        /// the bare name.
        /// </summary>
        internal static void AddIntKeyValuePairTable(this List<SqlParameter> p, IEnumerable<CustomMetaDataFilter> filters, string name = "customMetaDataFilters")
        {
            if (filters != null && filters.Count() > 0)
            {
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = CustomMetaDataFilterTableType.Create(filters.ToList()) });
            }
            else
            {
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = CustomMetaDataFilterTableType.CreateEmpty() });
            }
        }
    }
}
