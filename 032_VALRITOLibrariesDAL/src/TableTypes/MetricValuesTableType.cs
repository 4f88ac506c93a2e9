/*
 * Moves metric samples between the Metric model and SQL Server. Create flattens each metric's
 * MetricValues into one row per sample: metric id, data type, interval type and time, plus the raw
 * value bytes. GetMetrics reads result rows back into the matching Metric objects from the
 * caller's list, and ReadValue pulls each byte value from a reader. Both directions reverse byte
 * order on little-endian hosts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using VALRITO.Libraries.Model.Config;

// ReSharper disable LoopCanBeConvertedToQuery

namespace VALRITO.Libraries.DAL.TableTypes
{
    internal class MetricValuesTableType
    {
        internal static DataTable CreateEmpty()
        {
            return new DataTable()
            {
                Columns =
                {
                    new DataColumn("MetricId", typeof(Int32)),
                    new DataColumn("MetricDataType", typeof(Int32)),
                    new DataColumn("MetricIntervalType", typeof(Int32)),
                    new DataColumn("DateTime", typeof(DateTime)),
                    new DataColumn("Value", typeof(byte[]))
                }
            };
        }

        internal static DataTable Create(List<Metric> metrics)
        {
            var dt = CreateEmpty();
            foreach (var m in metrics)
            {
                foreach (var kv in m.MetricValues)
                {
                    var row = dt.NewRow();
                    row["MetricId"] = m.MetricId.Value;
                    row["MetricDataType"] = m.MetricDataType;
                    row["MetricIntervalType"] = kv.Value.MetricIntervalType;
                    row["DateTime"] = kv.Value.DateTime;
                    var value = kv.Value.Value;
                    // Stored bytes are big-endian; on little-endian hosts the order is flipped.
                    // A copy is reversed, so the caller's MetricValue bytes keep their order.
                    if (BitConverter.IsLittleEndian)
                    {
                        value = (byte[])value.Clone();
                        Array.Reverse(value);
                    }
                    row["Value"] = value;
                    dt.Rows.Add(row);
                }
            }
            return dt;
        }

        /// <summary>
        /// Expects the rows for each metric id to be contiguous, with id, time and value at
        /// ordinals 0, 1 and 2. When the id changes, Single looks up the metric and throws if none
        /// or several share that id. That metric's MetricValues is then replaced, dropping anything
        /// it held before. Every value read gets the interval type passed in.
        /// </summary>
        internal static List<Metric> GetMetrics(List<Metric> metrics, DataTable data, MetricIntervalTypes metricIntervalType)
        {
            if (Common.Data.DataTable.HasData(data))
            {
                Metric metric = null;
                using (var r = new DataTableReader(data))
                {
                    do
                    {
                        while (r.Read())
                        {
                            var metricId = r.GetInt32(0);
                            if (metric == null || metric.MetricId != metricId)
                            {
                                metric = metrics.Single(m => m.MetricId == metricId);
                                metric.MetricValues = new ConcurrentDictionary<KeyValuePair<MetricIntervalTypes, DateTime>, MetricValue>();
                            }
                            var dateTime = r.GetDateTime(1);
                            var key = new KeyValuePair<MetricIntervalTypes, DateTime>(metricIntervalType, dateTime);
                            var value = ReadValue(r, 2);
                            // TryAdd keeps the first value when two rows share a time for this
                            // metric.
                            metric.MetricValues.TryAdd(key, new MetricValue() { Value = value, MetricIntervalType = metricIntervalType, DateTime = dateTime });
                        }
                    } while (r.NextResult());
                }
            }
            return metrics;
        }

        /// <summary>
        /// Calling GetBytes with a null buffer returns the field length, which sizes the array for
        /// the second call; that length is cast to int for the read.
        /// </summary>
        internal static byte[] ReadValue(DbDataReader reader, int i)
        {
            long length = reader.GetBytes(i, 0, null, 0, 0);
            var data = new byte[length];
            reader.GetBytes(i, 0, data, 0, (int)length);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(data);
            }
            return data;
        }
    }

}
