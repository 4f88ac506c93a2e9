/*
 * Packs log-database server/database pairs into a two-column DataTable and adds it as a
 * table-valued parameter to either Dapper DynamicParameters or a SqlParameter list. Create adds
 * one row per entry onto the CreateEmpty schema. Both Add overloads fall back to that empty schema
 * for null or empty input, so the parameter is always present.
 */
using System.Collections.Generic;
using System.Data;
using VALRITO.Libraries.Model.Config;
using Dapper;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.DAL.TableTypes
{
    internal static class DatabaseArrayTableType
    {
        internal static DataTable CreateEmpty()
        {
            return new DataTable
            {
                Columns =
                {
                    new DataColumn("Server", typeof (string)),
                    new DataColumn("Database", typeof (string)),
                }
            };
        }

        internal static DataTable Create(List<LogDatabase> databases)
        {
            var dt = CreateEmpty();
            foreach (var db in databases)
            {
                var row = dt.NewRow();
                row["Server"] = db.Server;
                row["Database"] = db.Database;
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// Only this overload defaults the name to logDatabases; the SqlParameter overload requires
        /// a name. The @ prefix is added here, so pass the bare name.
        /// </summary>
        internal static void AddDatabaseTable(this DynamicParameters p, IEnumerable<LogDatabase> databases, string name = "logDatabases")
        {
            if (databases != null && databases.Count() > 0)
            {
                p.Add("@" + name, Create(databases.ToList()), DbType.Object);
            }
            else
            {
                p.Add("@" + name, CreateEmpty(), DbType.Object);
            }
        }

        internal static void AddDatabaseTable(this List<SqlParameter> p, IEnumerable<LogDatabase> databases, string name)
        {
            if (databases != null && databases.Count() > 0)
            {
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = Create(databases.ToList()) });
            }
            else
            {
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = CreateEmpty() });
            }
        }
    }
}
