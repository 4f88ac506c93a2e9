/*
 * Sends a list of event GUIDs to SQL Server as a one-column table-valued parameter. Create builds
 * rows on the CreateEmpty schema. The two AddEventsTable overloads, one for Dapper and one for raw
 * SqlParameter lists, choose between the filled table and the empty one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.DAL.TableTypes
{
    internal static class EventsTableType
    {        
        internal static DataTable CreateEmpty()
        {
            return new DataTable
            {
                Columns =
                {
                    new DataColumn("EventId", typeof (Guid)),
                }
            };
        }

        internal static DataTable Create(List<Guid> eventIds)
        {
            var dt = CreateEmpty();
            foreach (var eventId in eventIds)
            {
                var row = dt.NewRow();
                row["EventId"] = eventId;
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// A null or empty sequence still adds the parameter, as an empty EventId table, so the
        /// query never sees a missing argument; duplicate GUIDs pass through as separate rows.
        /// </summary>
        internal static void AddEventsTable(this DynamicParameters p, IEnumerable<Guid> eventIds, string name)
        {
            if (eventIds != null && eventIds.Count() > 0)
            {
                p.Add("@" + name, Create(eventIds.Select(value => value).ToList()), DbType.Object);
            }
            else
            {
                p.Add("@" + name, CreateEmpty(), DbType.Object);
            }
        }

        internal static void AddEventsTable(this List<SqlParameter> p, IEnumerable<Guid> eventIds, string name)
        {
            if (eventIds != null && eventIds.Count() > 0)
            {
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = Create(eventIds.Select(value => value).ToList()) });
            }
            else
            {
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = CreateEmpty() });
            }
        }
    }
}
