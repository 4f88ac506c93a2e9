/*
 * Passes a list of ints to SQL Server as a one-column Value table, through Dapper
 * DynamicParameters or a SqlParameter list. Both AddIntTable overloads build rows with Create on
 * the CreateEmpty schema. When the input is null or has no items they send the empty schema
 * instead, so the parameter is always bound.
 */
using System.Collections.Generic;
using System.Data;
using Dapper;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.DAL.TableTypes
{
    internal static class IntArrayTableType
    {
        internal static DataTable CreateEmpty()
        {
            return new DataTable
            {
                Columns =
                {
                    new DataColumn("Value", typeof(int)),
                }
            };
        }
        /// <summary>
        /// Rows keep the input order and any duplicates, one row per element.
        /// </summary>
        internal static DataTable Create(List<int> values)
        {
            var dt = CreateEmpty();
            foreach (var value in values)
            {
                var row = dt.NewRow();
                row["Value"] = value;
                dt.Rows.Add(row);
            }
            return dt;
        }
        internal static void AddIntTable(this DynamicParameters p, IEnumerable<int> intList, string name)
        {
            if (intList != null && intList.Count() > 0)
            {
                p.Add("@" + name, Create(intList.Select(value => value).ToList()), DbType.Object);
            }
            else
            {
                p.Add("@" + name, CreateEmpty(), DbType.Object);
            }
        }

        /// <summary>
        /// SqlDbType.Structured is what marks this SqlParameter as table-valued; the name gets its
        /// @ prefix here.
        /// </summary>
        internal static void AddIntTable(this List<SqlParameter> p, IEnumerable<int> intList, string name)
        {
            if (intList != null && intList.Count() > 0)
            {
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = Create(intList.Select(value => value).ToList()) });
            }
            else
            {
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = CreateEmpty() });
            }
        }

    }
}
