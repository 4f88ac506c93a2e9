/*
 * Sends integer key/value pairs to SQL Server as a two-column Key/Value table-valued parameter.
 * Create writes one row per pair onto the CreateEmpty schema. The Dapper and SqlParameter
 * overloads of AddIntKeyValuePairTable wrap it and substitute an empty table for null or empty
 * input.
 */
using System.Collections.Generic;
using System.Data;
using Dapper;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.DAL.TableTypes
{
    internal static class IntKeyValuePairArrayTableType
    {
        internal static DataTable CreateEmpty()
        {
            return new DataTable
            {
                Columns =
                {
                    new DataColumn("Key", typeof (int)),
                    new DataColumn("Value", typeof (int))
                }
            };
        }

        /// <summary>
        /// Keys are not checked for uniqueness, so pairs such as (1,2) and (1,3) become two rows.
        /// </summary>
        internal static DataTable Create(IEnumerable<KeyValuePair<int, int>> keyValues)
        {
            var dt = CreateEmpty();
            foreach (var keyValue in keyValues)
            {
                var row = dt.NewRow();
                row["Key"] = keyValue.Key;
                row["Value"] = keyValue.Value;
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// The @ is prefixed here, so callers pass the bare name; the parameter is added even when
        /// there are no pairs.
        /// </summary>
        internal static void AddIntKeyValuePairTable(this DynamicParameters p, IEnumerable<KeyValuePair<int, int>> keyValues, string name)
        {
            if (keyValues != null && keyValues.Count() > 0)
            {
                p.Add("@" + name, IntKeyValuePairArrayTableType.Create(keyValues.ToList()), DbType.Object);
            }
            else
            {
                p.Add("@" + name, IntKeyValuePairArrayTableType.CreateEmpty(), DbType.Object);
            }            
        }

        internal static void AddIntKeyValuePairTable(this List<SqlParameter> p, IEnumerable<KeyValuePair<int, int>> keyValues, string name)
        {
            if (keyValues != null && keyValues.Count() > 0)
            {
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = Create(keyValues.ToList()) });
            }
            else
            {
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = CreateEmpty() });
            }
        }
    }
}
