/*
 * Flattens LogPoint settings into a nine-column DataTable for a table-valued parameter, one row
 * per log point. CreateEmpty defines the columns and which of them accept nulls. Create fills
 * them, mapping each unset optional value to DBNull.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.DAL.TableTypes
{
    internal class LogPointTableType
    {
        /// <summary>
        /// Column order matters because table-valued parameters bind by position. The nullable
        /// columns line up with the optional LogPoint members, while EndPointId, Count and
        /// OverrideDaysToKeep are written for every row.
        /// </summary>
        internal static DataTable CreateEmpty()
        {
            return new DataTable()
            {
                Columns =
          {
              new DataColumn("EndPointId", typeof(Int32)),
              new DataColumn("MessageTypeId", typeof(Int32)){AllowDBNull = true},
              new DataColumn("Count", typeof(Int64)),
              new DataColumn("FirstSeen", typeof(DateTime)){AllowDBNull = true},
              new DataColumn("LastSeen", typeof(DateTime)){AllowDBNull = true},
              new DataColumn("OverrideDaysToKeep", typeof(bool)),
              new DataColumn("DaysToKeepEvents", typeof(Int32)){AllowDBNull = true},
              new DataColumn("DaysToKeepMessages", typeof(Int32)){AllowDBNull = true},
              new DataColumn("DaysToKeepContext", typeof(Int32)){AllowDBNull = true}

          }
            };
        }

        internal static DataTable Create(List<LogPoint> logPoints)
        {
            var dt = CreateEmpty();
            foreach (var lp in logPoints)
            {
                var row = dt.NewRow();
                // EndPoint and its EndPointId must be set: a null EndPoint or an id without a
                // value throws before the row is added.
                row["EndPointId"] = lp.EndPoint.EndPointId.Value;
                // DBNull is written when MessageType is null or carries no id; the object cast
                // lets the ?? operator mix an int with DBNull.
                row["MessageTypeId"] = lp.MessageType?.MessageTypeId ?? (object) DBNull.Value;
                row["Count"] = lp.Count;
                if (lp.FirstSeen.HasValue)
                {
                    row["FirstSeen"] = lp.FirstSeen.Value;
                }
                else
                {
                    row["FirstSeen"] = DBNull.Value;
                }

                if (lp.LastSeen.HasValue)
                {
                    row["LastSeen"] = lp.LastSeen.Value;
                }
                else
                {
                    row["LastSeen"] = DBNull.Value;
                }
                row["OverrideDaysToKeep"] = lp.OverrideDaysToKeep;
                if (lp.DaysToKeepEvents.HasValue)
                {
                    row["DaysToKeepEvents"] = lp.DaysToKeepEvents.Value;
                }
                else
                {
                    row["DaysToKeepEvents"] = DBNull.Value;
                }

                // The model's DaysToKeepBodies lands in the DaysToKeepMessages column.
                if (lp.DaysToKeepBodies.HasValue)
                {
                    row["DaysToKeepMessages"] = lp.DaysToKeepBodies.Value;
                }
                else
                {
                    row["DaysToKeepMessages"] = DBNull.Value;
                }
                if (lp.DaysToKeepContext.HasValue)
                {
                    row["DaysToKeepContext"] = lp.DaysToKeepContext.Value;
                }
                else
                {
                    row["DaysToKeepContext"] = DBNull.Value;
                }
                dt.Rows.Add(row);
            }
            return dt;
        }
    }

}
