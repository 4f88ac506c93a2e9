/*
 * Checks the DataTable builders that feed table-valued parameters: plain id lists, monitor search
 * resources, log points and metric values. Each builder maps one object to one row, turning a zero
 * id or an unset value into DBNull. The metric builder writes each value's bytes in big-endian
 * order without touching the caller's array.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log.MonitorSearch;
using Xunit;

namespace Backend.Tests.Dal
{
    public class TableTypeTests
    {
        [Fact]
        public void IdTable_OneRowPerIdAndEmptyTableForNoIds()
        {
            var p = new DynamicParameters();
            p.AddIdTable(new[] { 3, 5 }, "ids");
            // A null list still adds a table with the Id column and no rows, so the parameter is
            // always present.
            p.AddIdTable(null, "none");

            Assert.Equal(new object[] { 3, 5 }, p.Get<DataTable>("ids").Rows.Cast<DataRow>().Select(r => r["Id"]));
            Assert.Equal("Id", p.Get<DataTable>("none").Columns.Cast<DataColumn>().Single().ColumnName);
            Assert.Empty(p.Get<DataTable>("none").Rows);
        }

        [Fact]
        public void ResourcesIds_ZeroIdAndMissingLinksBecomeDbNull()
        {
            var dt = ResourcesIdsTableType.Create(new List<SearchResources>
            {
                new SearchResources { ResourceId = 0, MonitorAgentId = 2 },
                new SearchResources { ResourceId = 7, MonitorAgentId = 2, CategoryId = 4, ApplicationId = 5 },
            });

            // A ResourceId of 0 counts as no id, and the unset category and application ids become
            // DBNull as well.
            Assert.Equal(new object[] { DBNull.Value, 2, DBNull.Value, DBNull.Value }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { 7, 2, 4, 5 }, dt.Rows[1].ItemArray);
        }

        [Fact]
        public void LogPoints_BodiesGoToMessagesColumnAndNullsToDbNull()
        {
            var dt = LogPointTableType.Create(new List<LogPoint>
            {
                new LogPoint { EndPoint = new EndPoint { EndPointId = 1 }, Count = 9, OverrideDaysToKeep = true, DaysToKeepBodies = 30 },
            });

            var row = dt.Rows.Cast<DataRow>().Single();
            // Count comes back as a long, so the expected value must be 9L; an int 9 would not
            // equal it in the object comparison.
            Assert.Equal(new object[] { 1, DBNull.Value, 9L, DBNull.Value, DBNull.Value, true, DBNull.Value, 30, DBNull.Value }, row.ItemArray);
        }

        [Fact]
        public void MetricValues_OneRowPerValueStoredBigEndian()
        {
            var at = new DateTime(2024, 1, 2, 3, 0, 0);
            var metric = new Metric
            {
                MetricId = 11,
                MetricValues = new ConcurrentDictionary<KeyValuePair<MetricIntervalTypes, DateTime>, MetricValue>(),
            };
            foreach (var offset in new[] { 0, 1 })
            {
                // 258 is 0x0102 and 259 is 0x0103. BitConverter gives their bytes low byte first
                // on a little-endian machine, and the table must hold them as 0, 0, 1, 2 and 0, 0,
                // 1, 3.
                var value = new MetricValue { DateTime = at.AddHours(offset), Value = BitConverter.GetBytes(258 + offset) };
                metric.MetricValues[new KeyValuePair<MetricIntervalTypes, DateTime>(value.MetricIntervalType, value.DateTime)] = value;
            }

            // The values live in a ConcurrentDictionary with no set order, so rows are sorted by
            // DateTime before indexing.
            var rows = MetricValuesTableType.Create(new List<Metric> { metric }).Rows.Cast<DataRow>().OrderBy(r => (DateTime)r["DateTime"]).ToList();

            Assert.Equal(2, rows.Count);
            Assert.All(rows, r => Assert.Equal(11, r["MetricId"]));
            Assert.Equal(new byte[] { 0, 0, 1, 2 }, rows[0]["Value"]);
            Assert.Equal(new byte[] { 0, 0, 1, 3 }, rows[1]["Value"]);
        }

        [Fact]
        public void MetricValues_CallersBytesKeepTheirOrder()
        {
            var value = new MetricValue { DateTime = new DateTime(2024, 1, 2), Value = BitConverter.GetBytes(258) };
            var metric = new Metric
            {
                MetricId = 11,
                MetricValues = new ConcurrentDictionary<KeyValuePair<MetricIntervalTypes, DateTime>, MetricValue>(),
            };
            metric.MetricValues[new KeyValuePair<MetricIntervalTypes, DateTime>(value.MetricIntervalType, value.DateTime)] = value;

            // If the builder reversed the caller's array in place, a second build from the same
            // metric would flip the bytes back. The unchanged array and the second table both
            // check against that.
            MetricValuesTableType.Create(new List<Metric> { metric });
            var second = MetricValuesTableType.Create(new List<Metric> { metric });

            Assert.Equal(BitConverter.GetBytes(258), value.Value);
            Assert.Equal(new byte[] { 0, 0, 1, 2 }, second.Rows[0]["Value"]);
        }
    }
}
