/*
 * Stores distributed notification log entries through a stored procedure and runs counted and
 * paged searches across several log databases. A search builds one SELECT fragment per log
 * database with GetNotificationSearchWhereFilter and joins the fragments with UNION. It then puts
 * text built from the requested alarm and monitor view ids in front, via AddAlarmsAndMonitorViews,
 * and sends the whole thing as raw SQL. Both search methods get their date parameters from
 * DefaultLogDateTimeParameters, which can change searchParameters.To in place. When a query fails,
 * the SQL is logged with the date values and the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.Extensions;
using VALRITO.Libraries.DAL.Log.Helpers;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Api.v4.NotificationSearchResult;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Model.Log.NotificationSearch;
using VALRITO.Libraries.Model.Config;
using log4net;
using VALRITO.Libraries.Model.Config.Extensions;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.DAL.Log
{
    public class DistributedNotifications : DataAccess
    {
        public DistributedNotifications(string connectionString, string currentUser) : base(connectionString, currentUser) { }

        public Guid? Insert(DistributedNotification distributedNotification, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@notificationType", distributedNotification.NotificationType);
            if (distributedNotification.AlarmId != null)
            {
                p.Add("@alarmId", distributedNotification.AlarmId);
            }

            if (distributedNotification.MonitorViewId != null)
            {
                p.Add("@monitorViewId", distributedNotification.MonitorViewId);
            }

            p.Add("@logDateTime", distributedNotification.LogDateTime, dbType: DbType.DateTimeOffset);
            p.Add("@statusCode", distributedNotification.StatusCode);
            p.Add("@logText", distributedNotification.LogText);
            p.Add("@correlationId", correlationId);
            p.Add("@domainUser", currentUser);

            using (var conn = this.GetSqlConnection())
            {
                return conn.Query<Guid?>("Log_DistributedNotifications_Insert", p, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }


        /// <summary>
        /// A shared static logger that both search methods use to record the SQL that failed.
        /// </summary>
        internal static readonly ILog log = LogManager.GetLogger("DAL MonitorEvents");

        /// <summary>
        /// Each log database adds one count row to a UNION query. With no log databases there is
        /// nothing to union, so a zero total with an empty list is returned without touching the
        /// database.
        /// </summary>
        public NotificationSearchCount NotificationSearchCount(SearchParameters searchParameters)
        {
            if (searchParameters.LogDatabases == null || searchParameters.LogDatabases.Count == 0)
            {
                return new NotificationSearchCount
                {
                    TotalNumberOfItemsAvailable = 0,
                    SearchCountInLogDatabases = new List<NotificationSearchCountLogDatabase>()
                };
            }

            var p = DefaultLogDateTimeParameters(searchParameters);

            var notificationSearchHelper = new NotificationSearchHelper(this.connectionString, this.currentUser);
            var countSql = string.Empty;

            var iteration = 0;
            foreach (var logDb in searchParameters.LogDatabases)
            {
                var sqlWhere = GetNotificationSearchWhereFilter(searchParameters, notificationSearchHelper, logDb, CountType.Basic);

                // The first fragment is only wrapped in parentheses, and each later one is
                // prefixed with UNION. Because UNION drops identical rows, a log database listed
                // twice gives one count row, not two.
                if (iteration == 0)
                {
                    countSql = $"({sqlWhere})\r\n";
                }
                else
                {
                    countSql = $"{countSql}UNION\r\n({sqlWhere})";
                }

                iteration++;
            }

            try
            {
                var result = new NotificationSearchCount();
                var resultLists = this.RawQuery_Count(countSql, p, searchParameters);

                // An aggregate without GROUP BY still returns a row when nothing matches, so
                // databases with a zero count are dropped here. For example, counts of 5, 0 and 3
                // leave two entries and a total of 8.
                result.SearchCountInLogDatabases = resultLists.Where(db => db.TotalNumberOfItemsAvailable > 0).ToList();
                result.TotalNumberOfItemsAvailable = result.SearchCountInLogDatabases.Sum(db => db.TotalNumberOfItemsAvailable);
                
                return result;
            }
            catch (Exception ex)
            {
                // The date values are logged as DECLARE lines ahead of the count SQL. The bare
                // throw keeps the original exception and its stack trace for the caller.
                log.Error($"SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIME(2) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIME(2) = '{searchParameters.To}'\r\n{countSql}\r\n'", ex);
                throw;
            }            
        }

        public List<NotificationSearchResultDistributedNotification> NotificationSearch(SearchParameters searchParameters)
        {
            var notificationSearchHelper = new NotificationSearchHelper(this.connectionString, this.currentUser);
            var p = DefaultLogDateTimeParameters(searchParameters);

            // Pages are 1-based. With NumberOfItems 20 and Page 3, initialLowerBound is 40,
            // lowerBound is 41 and upperBound is 60. Page 1 gives rows 1 to 20.
            var initialLowerBound = (searchParameters.NumberOfItems * (searchParameters.Page - 1));
            var lowerBound = initialLowerBound + 1;
            var upperBound = lowerBound - 1 + searchParameters.NumberOfItems;

            var iteration = 0;
            var resultSql = string.Empty;
            // As in the count method, with no log databases there is nothing to union, so an empty
            // result is returned instead of running a query.
            if (searchParameters.LogDatabases == null || searchParameters.LogDatabases.Count == 0)
            {
                return new List<NotificationSearchResultDistributedNotification>();
            }

            foreach (var logDb in searchParameters.LogDatabases)
            {
                var sqlWhere = GetNotificationSearchWhereFilter(searchParameters, notificationSearchHelper, logDb, CountType.None);

                if (iteration == 0)
                {
                    resultSql = "(" + sqlWhere.ToString() + ")\r\n";
                }
                else
                {
                    resultSql = $"{resultSql}UNION\r\n({sqlWhere})";
                }

                iteration++;
            }

            // Rows from all log databases are numbered together in a CTE, newest LogDateTime
            // first. Only the rows numbered between the two bounds are returned, in row-number
            // order, so paging runs over the merged set rather than per database.
            var lazySql = $@";WITH [SearchResult] AS (SELECT ROW_NUMBER() OVER (ORDER BY [LogDateTime] DESC) AS [RowNumber], *";
            lazySql += $" FROM ({resultSql}) AS [SRLogs])\r\n\r\nSELECT \r\n[SR].[DistributedNotificationId],\r\n[SR].[NotificationType],\r\n[SR].[AlarmId],\r\n[SR].[MonitorViewId],\r\n[SR].[LogDateTime],\r\n[SR].[StatusCode],\r\n[SR].[LogText],\r\n[SR].[CorrelationId],\r\n[SR].[CreatedBy],\r\n[SR].[Created],\r\n[SR].[LogDatabaseId]\r\nFROM \r\n[SearchResult] SR\r\nWHERE [RowNumber] BETWEEN {lowerBound} AND {upperBound}\r\nORDER BY [SR].[RowNumber]\r\n";

            try
            {
                return RawQuery_Select(lazySql, p, searchParameters);
            }
            catch (Exception ex)
            {
                // The failure log rebuilds the same alarm and monitor view prefix that
                // RawQuery_Select used, so the logged text matches the statement that was sent.
                var logSql = AddAlarmsAndMonitorViews(searchParameters);
                logSql.AppendLine(lazySql);

                var error = $"SQL Query failed: '\r\nDECLARE @logDateTimeFrom DATETIME2(7) = '{searchParameters.From}'\r\n,@logDateTimeTo DATETIME2(7) = '{searchParameters.To}'\r\n{logSql.ToString()}\r\n'";

                log.Error(error, ex);
                
                throw;
            }
        }

        /// <summary>
        /// The prefix from AddAlarmsAndMonitorViews goes in front of the count SQL. The command
        /// timeout is raised to 300 seconds. Dapper maps each row's TotalNumberOfItemsAvailable and
        /// LogDatabaseId columns by name.
        /// </summary>
        private List<NotificationSearchCountLogDatabase> RawQuery_Count(string sql, DynamicParameters p, SearchParameters searchParameters)
        {
            var sb = AddAlarmsAndMonitorViews(searchParameters);
            sb.AppendLine(sql);

            using (var conn = this.GetSqlConnection())
            {
                return conn.Query<NotificationSearchCountLogDatabase>(sb.ToString(), p, commandType: CommandType.Text, commandTimeout: 300).ToList();
            }
        }
        private static StringBuilder AddAlarmsAndMonitorViews(SearchParameters searchParameters)
        {
            var sb = new StringBuilder();

            if (searchParameters.Alarms != null && searchParameters.Alarms.Count > 0)
            {
                var tt = IdArrayTableType.CreateRaw(searchParameters.Alarms.GetUniqueItemIds(), "@alarmIds");
                sb.AppendLine(tt.ToString());
            }

            if (searchParameters.MonitorViews != null && searchParameters.MonitorViews.Count > 0)
            {
                var tt = IdArrayTableType.CreateRaw(searchParameters.MonitorViews.GetUniqueItemIds(), "@monitorViewIds");
                sb.AppendLine(tt.ToString());
            }

            return sb;
        }

        /// <summary>
        /// From is passed unchanged. A To with no sub-second part is pushed to the end of its
        /// second by adding TicksPerSecond - 1 (9,999,999 ticks): 12:00:05.000 becomes
        /// 12:00:05.9999999, so BETWEEN covers that whole second. The new value is written back to
        /// searchParameters, and its millisecond is then 999, so a second call does not widen it
        /// again.
        /// </summary>
        private static DynamicParameters DefaultLogDateTimeParameters(SearchParameters searchParameters)
        {
            var p = new DynamicParameters();
            p.Add("@logDateTimeFrom", value: searchParameters.From, dbType: DbType.DateTimeOffset);

            if (searchParameters.To.Millisecond == 0 && searchParameters.To.Microseconds() == 0 && searchParameters.To.Nanoseconds() == 0)
            {
                searchParameters.To = searchParameters.To.AddTicks(TimeSpan.TicksPerSecond - 1);
            }

            p.Add("@logDateTimeTo", value: searchParameters.To, dbType: DbType.DateTimeOffset);
            return p;
        }

        /// <summary>
        /// None selects notification rows; Basic selects a per-database count.
        /// </summary>
        enum CountType { None, Basic, GroupBy, LazyGroupBy }

        /// <summary>
        /// The log database id is written into each fragment as a literal column, so every row or
        /// count can be traced to its source database. The FROM source and the alarm and monitor
        /// view joins come from the helper. Every fragment ends with the shared date-range filter.
        /// </summary>
        private static StringBuilder GetNotificationSearchWhereFilter(SearchParameters searchParameters, NotificationSearchHelper helper, LogDatabase logDatabase, CountType countType)
        {
            var sql = new StringBuilder();

            if (countType == CountType.None)
            {
                // DISTINCT removes the duplicate notification rows that the alarm and monitor view
                // joins can produce.
                sql.Append($"SELECT DISTINCT {logDatabase.LogDatabaseId} AS [LogDatabaseId],[DistributedNotificationId],[NotificationType],[AlarmId],[MonitorViewId],[LogDateTime],[StatusCode],[LogText],[CorrelationId],[CreatedBy],[Created]");
            }


            if (countType == CountType.Basic)
            {
                // A grouped search counts every joined row. Otherwise distinct notification ids
                // are counted, so rows repeated by the joins are not counted twice.
                var isGroupedSearch = searchParameters.GroupBy != null && searchParameters.GroupBy.Count > 0;

                if (isGroupedSearch)
                {
                    sql.Append($"SELECT COUNT_BIG(1) [TotalNumberOfItemsAvailable], {logDatabase.LogDatabaseId} AS [LogDatabaseId]");
                }
                else
                {
                    sql.Append($"SELECT COUNT_BIG(DISTINCT [DN].[DistributedNotificationId]) AS [TotalNumberOfItemsAvailable], {logDatabase.LogDatabaseId} AS [LogDatabaseId]");
                }
            }

            sql.Append($" FROM " + helper.GetLogDatabase_DistributedNotifications(logDatabase));
            sql.Append(helper.JoinAlarmsMonitorViews(logDatabase, searchParameters));

            // Where dates
            sql.Append("\r\nWHERE [DN].[LogDateTime] BETWEEN @logDateTimeFrom AND @logDateTimeTo");

            return sql;
        }


        private List<DistributedNotification> Query(DynamicParameters p, string procedureName)
        {
            using (var conn = this.GetSqlConnection())
            {
                return conn.Query<DistributedNotification>(procedureName, p).ToList();
            }
        }

        /// <summary>
        /// Uses the same id prefix as RawQuery_Count but the default command timeout. Result
        /// columns map by name onto the search result type.
        /// </summary>
        private List<NotificationSearchResultDistributedNotification> RawQuery_Select(string sql, DynamicParameters p, SearchParameters searchParameters)
        {
            var sb = AddAlarmsAndMonitorViews(searchParameters);
            sb.AppendLine(sql);

            using (var conn = this.GetSqlConnection())
            {
                return conn.Query<NotificationSearchResultDistributedNotification>(sb.ToString(), p, commandType: CommandType.Text).ToList();
            }
        }
    }
}
