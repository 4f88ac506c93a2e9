/*
 * Converts Resource objects into a ten-column DataTable of identity, placement and status data,
 * one row per resource, for a table-valued parameter. Unset optional links and ids become DBNull.
 * A few fields are normalised on the way: the status is sent as an int, the expected status only
 * when it differs, and missing log text as an empty string.
 */
using System.Collections.Generic;
using System.Data;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.DAL.TableTypes
{
    internal class ResourcesTableType
    {
        internal static DataTable CreateEmpty()
        {
            return new DataTable()
            {
                Columns =
          {
              new DataColumn("ResourceId", typeof(int)){AllowDBNull = true},
              new DataColumn("Name", typeof(string)),
              new DataColumn("Description", typeof(string)),
              new DataColumn("MonitorAgentId", typeof(int)),
              new DataColumn("CategoryId", typeof(int)){AllowDBNull = true},
              new DataColumn("ApplicationId", typeof(int)){AllowDBNull = true},
              new DataColumn("StatusCode", typeof(int)),
              new DataColumn("ExpectedStatusCode", typeof(int)){AllowDBNull = true},
              new DataColumn("ErrorCode", typeof(int)),
              new DataColumn("LogText", typeof(string))
          }
            };
        }

        /// <summary>
        /// MonitorAgent must not be null, since its id is read without a check.
        /// </summary>
        internal static DataTable Create(List<Resource> resources)
        {
            var dt = CreateEmpty();
            foreach (var resource in resources)
            {
                var row = dt.NewRow();
                if (resource.ResourceId.HasValue)
                {
                    row["ResourceId"] = resource.ResourceId.Value;
                }
                else
                {
                    row["ResourceId"] = System.DBNull.Value;
                }

                // Name and Description are read through the MonitorItem cast of the resource.
                row["Name"] = ((MonitorItem)resource).Name;
                row["Description"] = ((MonitorItem)resource).Description;
                row["MonitorAgentId"] = resource.MonitorAgent.MonitorAgentId;
                if (resource.Category != null)
                {
                    row["CategoryId"] = resource.Category.CategoryId;
                }
                else
                {
                    row["CategoryId"] = System.DBNull.Value;
                }
                if (resource.Application != null)
                {
                    row["ApplicationId"] = resource.Application.ApplicationId;
                }
                else
                {
                    row["ApplicationId"] = System.DBNull.Value;
                }

                row["StatusCode"] = (int)resource.StatusCode;
                // ExpectedStatusCode is sent only as a deviation: with status 1 and expected 1 the
                // column is DBNull, and with status 1 and expected 2 it holds 2.
                if (resource.StatusCode != resource.ExpectedStatusCode)
                {
                    row["ExpectedStatusCode"] = resource.ExpectedStatusCode;
                }
                else
                {
                    row["ExpectedStatusCode"] = System.DBNull.Value;
                }

                row["ErrorCode"] = resource.ErrorCode;
                // LogText is never sent as NULL; a missing text becomes an empty string.
                row["LogText"] = resource.LogText ?? string.Empty;
                dt.Rows.Add(row);
            }
            return dt;
        }

    }
}
