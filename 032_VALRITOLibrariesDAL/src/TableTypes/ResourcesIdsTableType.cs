/*
 * Builds the resource-id table used by monitor searches, in the [dbo].[ResourcesIdsTableType]
 * shape of resource, agent, category and application ids. Create works from SearchResources rows,
 * or projects full Resource objects into them. CreateRaw writes the same data as T-SQL that
 * declares and fills a table variable. The two AddResourcesIdsTable extensions bind the table on a
 * Dapper DynamicParameters bag, and the list's element type picks the overload.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log.MonitorSearch;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.DAL.TableTypes
{
    internal static class ResourcesIdsTableType
    {
        internal static DataTable CreateEmpty()
        {
            return new DataTable
            {
                Columns =
                {
                    new DataColumn("ResourceId", typeof(int)),
                    new DataColumn("MonitorAgentId", typeof(int)),
                    new DataColumn("CategoryId", typeof(int)){AllowDBNull = true},
                    new DataColumn("ApplicationId", typeof(int)){AllowDBNull = true}
                }
            };
        }


        internal static StringBuilder CreateRaw(List<SearchResources> resources, string parameterName)
        {
            var sb = new StringBuilder();
            sb.AppendLine("DECLARE " + parameterName + " [dbo].[ResourcesIdsTableType]");

            foreach (var resource in resources)
            {
                sb.AppendLine(string.Format(
                    "insert into {0} values({1},{2},{3},{4})",
                    parameterName,
                    resource.ResourceId,
                    resource.MonitorAgentId,
                    resource.CategoryId.HasValue ? resource.CategoryId.Value.ToString() : "null",
                    resource.ApplicationId.HasValue ? resource.ApplicationId.Value.ToString() : "null"
                ));
            }
            sb.AppendLine();
            return sb;
        }

        /// <summary>
        /// A null or empty list binds an empty table. With stringQuery set, Dapper's
        /// AsTableValuedParameter tags the table with the [dbo].[ResourcesIdsTableType] type name;
        /// otherwise the bare DataTable is passed.
        /// </summary>
        internal static void AddResourcesIdsTable(this DynamicParameters p, List<SearchResources> resources, string parameterName, bool stringQuery = false)
        {
            DataTable dt;
            if (resources != null && resources.Count() > 0)
            {
                dt = Create(resources);
            }
            else
            {
                dt = ResourcesIdsTableType.CreateEmpty();
            }

            if (stringQuery)
            {
                p.Add("@" + parameterName, dt.AsTableValuedParameter("[dbo].[ResourcesIdsTableType]"), DbType.Object);
            }
            else
            {
                p.Add("@" + parameterName, dt, DbType.Object);
            }
        }

        internal static DataTable Create(List<SearchResources> resources)
        {
            var dt = CreateEmpty();
            foreach (var resource in resources)
            {
                var row = dt.NewRow();
                row["MonitorAgentId"] = resource.MonitorAgentId;
                // A ResourceId of 0 is sent as NULL, so 0 never reaches the server in this column.
                if (resource.ResourceId == 0)
                {
                    row["ResourceId"] = System.DBNull.Value;
                }
                else
                {
                    row["ResourceId"] = resource.ResourceId;
                }

                if (!resource.CategoryId.HasValue)
                {
                    row["CategoryId"] = System.DBNull.Value;
                }
                else
                {
                    row["CategoryId"] = resource.CategoryId;
                }

                if (!resource.ApplicationId.HasValue)
                {
                    row["ApplicationId"] = System.DBNull.Value;
                }
                else
                {
                    row["ApplicationId"] = resource.ApplicationId;
                }

                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// Resource.ResourceId and MonitorAgent.MonitorAgentId must have values, or .Value throws.
        /// A missing Category or Application becomes a null id and then DBNull in the row.
        /// </summary>
        internal static DataTable Create(List<Resource> resources)
        {
            return Create(resources.Select(r => new SearchResources
            {
                ResourceId = r.ResourceId.Value,
                MonitorAgentId = r.MonitorAgent.MonitorAgentId.Value,
                CategoryId = r.Category?.CategoryId,
                ApplicationId = r.Application?.ApplicationId
            }).ToList());
        }
    }

    public static class ResourcesIdsTableTypeExtensions
    {
        /// <summary>
        /// Public entry point for full Resource lists, with the name defaulting to resources. It
        /// goes through the projecting Create, so a resource with id 0 is also sent as NULL.
        /// </summary>
        public static void AddResourcesIdsTable(this DynamicParameters p, List<Resource> list, string name = "resources")
        {
            if (list != null && list.Count() > 0)
            {
                p.Add("@" + name, ResourcesIdsTableType.Create(list), DbType.Object);
            }
            else
            {
                p.Add("@" + name, ResourcesIdsTableType.CreateEmpty(), DbType.Object);
            }
        }
    }
}
