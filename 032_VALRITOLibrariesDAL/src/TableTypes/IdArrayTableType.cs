/*
 * Builds int id lists for the [dbo].[IdArrayTableType] table type in two forms. One is a DataTable
 * bound as a table-valued parameter through Dapper or SqlParameter. The other, from CreateRaw, is
 * literal T-SQL that declares and fills a table variable. The Add overloads fall back to an empty
 * one-column table for null or empty input.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using Dapper;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.DAL.TableTypes
{
    internal static class IdArrayTableType
    {
        internal static DataTable CreateEmpty()
        {
            return new DataTable
            {
                Columns =
                {
                    new DataColumn("Id", typeof (int))
                }
            };
        }

        internal static StringBuilder CreateRaw(List<int> ids, string parameterName)
        {
            var sb = new StringBuilder();
            sb.AppendLine("DECLARE " + parameterName + " [dbo].[IdArrayTableType]");

            foreach (var id in ids)
            {
                sb.AppendLine(string.Format("insert into {0} values({1})", parameterName, id));
            }
            sb.AppendLine();
            return sb;
        }

        internal static DataTable Create(List<int> values)
        {
            var dt = CreateEmpty();
            foreach (var value in values)
            {
                var row = dt.NewRow();
                row["Id"] = value;
                dt.Rows.Add(row);
            }
            return dt;
        }

        internal static void AddIdTable(this DynamicParameters p, IEnumerable<int> idList, string name)
        {
            if (idList != null && idList.Count() > 0)
            {
                p.Add("@" + name, Create(idList.ToList()), DbType.Object);
            }
            else
            {
                p.Add("@" + name, CreateEmpty(), DbType.Object);
            }
        }

        internal static void AddIdTable(this List<SqlParameter> p, IEnumerable<int> idList, string name)
        {
            if (idList != null && idList.Count() > 0)
            {
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = Create(idList.ToList()) });
            }
            else
            {
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = CreateEmpty() });
            }
        }

    }
}
