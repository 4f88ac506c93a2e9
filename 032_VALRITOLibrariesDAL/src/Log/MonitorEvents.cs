/*
 * Reads and writes monitor events in log databases, mostly through stored procedures, and builds
 * monitor-search SQL text by hand. The selecting, counting, inserting and cleanup methods each
 * fill a DynamicParameters set and call a named procedure. The search methods first call
 * DefaultLogDateTimeParameters, which also changes the caller's SearchParameters.To. They then
 * build one SELECT per log database with GetMonitorSearchWhereFilter and join the branches with
 * UNION. The filter builder appends to a shared parameter list, which is bound by AddParameters
 * before the query runs. Rows come back through Dapper multi-mapping, and consecutive rows with
 * the same event ID are folded into one event with its resource, source, category and application
 * attached.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Api.v4.MonitorSearchResult;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Model.Log.MonitorSearch;
using Dapper;
using System.Text;
using VALRITO.Libraries.DAL.Log.Helpers;
using Microsoft.Data.SqlClient;
using VALRITO.Libraries.Common.Generic;
using log4net;

namespace VALRITO.Libraries.DAL.Log
{
    /// <summary>
    /// Data access for monitor events. It relies on the connection string and the current user held
    /// by DataAccess, and every query opens its own connection.
    /// </summary>
    public class MonitorEvents : DataAccess
    {
        /// <summary>
        /// Used only to write the failing SQL, together with its parameter values, when a
        /// hand-built search query throws.
        /// </summary>
        internal static readonly ILog log = LogManager.GetLogger("DAL MonitorEvents");

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="connectionString">Configuration DB's connection string</param>
        /// <param name="currentUser">Domain user making the call</param>
        public MonitorEvents(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
            
        }

        #region Monitorview Events

        /// <summary>
        /// Finds a monitor event by monitor view ID
        /// </summary>
        /// <param name="monitorViewId">Monitor view ID</param>
        /// <param name="fromDate">Date and time of the event</param>
        /// <param name="toDate">Date and time of the event</param>
        /// <param name="server">Server name of the database where the resource is stored</param>
        /// <param name="database">Name of the database where the resource is stored</param>
        /// <returns>List of all found monitor events</returns>
        public List<MonitorEvent> SelectByMonitorViewId(int monitorViewId, DateTime fromDate, DateTime toDate, string server, string database)
        {
            // The arguments go straight through to the procedure with no checks; the procedure
            // decides how the date range and the server and database names are applied.
            var p = new DynamicParameters();
            p.Add("@monitorViewId", monitorViewId);
            p.Add("@fromDate", fromDate);
            p.Add("@toDate", toDate);
            p.Add("@logServerName", server);
            p.Add("@logDatabaseName", database);

            // Query folds the procedure's rows into events, so the procedure must return columns
            // in an order that splits at ResourceId, MonitorAgentId, CategoryId and ApplicationId.
            return Query(p, "Log_MonitorEvents_SelectByMessageViewId");
        }

        /// <summary>
        /// Finds a count of monitor events by monitor view ID
        /// </summary>
        /// <param name="monitorViewId">Monitor view ID</param>
        /// <param name="fromDate">Date and time of the event</param>
        /// <param name="toDate">Date and time of the event</param>
        /// <param name="server">Server name of the database where the resource is stored</param>
        /// <param name="database">Name of the database where the resource is stored</param>
        /// <returns>Number of found monitor events</returns>
        public int CountByMonitorViewId(int monitorViewId, DateTime fromDate, DateTime toDate, string server, string database)
        {
            var p = new DynamicParameters();
            p.Add("@monitorViewId", monitorViewId);
            p.Add("@fromDate", fromDate);
            p.Add("@toDate", toDate);
            p.Add("@logServerName", server);
            p.Add("@logDatabaseName", database);
            // Takes the same filters as SelectByMonitorViewId but returns only the number from the
            // count procedure, with no paging arguments.
            return Count(p, "Log_MonitorEvents_CountByMonitorViewId");
        }

        /// <summary>
        /// Finds a monitor event by resource ID
        /// </summary>
        /// <param name="resourceId">Resource ID</param>
        /// <param name="fromDate">Date and time of the event</param>
        /// <param name="toDate">Date and time of the event</param>
        /// <param name="server">Server name of the database where the resource is stored</param>
        /// <param name="database">Name of the database where the resource is stored</param>
        /// <param name="numberOfItems">Number of the items</param>
        /// <param name="numberOfItemsOffset">Number of the items</param>
        /// <param name="page">Used to offset the row number by page</param>
        /// <returns>List of all found monitor events</returns>
        public List<MonitorEvent> SelectByResourceId(int resourceId, DateTime fromDate, DateTime toDate, string server, string database, int numberOfItems, int page, int numberOfItemsOffset)
        {
            var p = new DynamicParameters();
            p.Add("@resourceId", resourceId);
            p.Add("@fromDate", fromDate);
            p.Add("@toDate", toDate);
            p.Add("@logServerName", server);
            p.Add("@logDatabaseName", database);
            // The paging values are passed through unchanged, so any page arithmetic happens
            // inside the procedure.
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@numberOfItemsOffset", numberOfItemsOffset);
            p.Add("@page", page);

            return Query(p, "Log_MonitorEvents_SelectByResourceId");
        }

        /// <summary>
        /// Finds a count of monitor events by resource ID
        /// </summary>
        /// <param name="resourceId">Resource ID</param>
        /// <param name="fromDate">Date and time of the event</param>
        /// <param name="toDate">Date and time of the event</param>
        /// <param name="server">Server name of the database where the resource is stored</param>
        /// <param name="database">Name of the database where the resource is stored</param>
        /// <returns>Number of found monitor events</returns>
        public int CountByResourceId(int resourceId, DateTime fromDate, DateTime toDate, string server, string database)
        {
            var p = new DynamicParameters();
            p.Add("@resourceId", resourceId);
            p.Add("@fromDate", fromDate);
            p.Add("@toDate", toDate);
            p.Add("@logServerName", server);
            p.Add("@logDatabaseName", database);
            return Count(p, "Log_MonitorEvents_CountByResourceId");
        }
        #endregion

        #region CRUD
        /// <summary>
        /// Inserts a monitor event into the log database
        /// </summary>
        /// <param name="monitorEvent">A monitor event</param>
        public virtual void InsertEvent(MonitorEvent monitorEvent)
        {
            var p = new DynamicParameters();
            // The timestamp is typed as DateTimeOffset so its offset is sent with the value.
            p.Add("@logDateTime", monitorEvent.LogDateTime, DbType.DateTimeOffset);
            // Resource must be set, because its ResourceId is read here and a null Resource
            // throws.
            p.Add("@resourceId", monitorEvent.Resource.ResourceId);
            p.Add("@statusCode", monitorEvent.StatusCode);
            p.Add("@errorCode", monitorEvent.ErrorCode);
            p.Add("@expectedStatusCode", monitorEvent.ExpectedStatusCode);
            p.Add("@logText", monitorEvent.LogText);
            // The event is stamped with the user given to the constructor, not with a value taken
            // from the event.
            p.Add("@domainUser", currentUser);
            
            Execute(p, "Log_MonitorEvents_Insert");
        }

        /// <summary>
        /// Deletes old monitor events
        /// </summary>
        /// <param name="server">Server name</param>
        /// <param name="database">Database name</param>
        /// <param name="correlationId">Correlation ID</param>
        public virtual void DeleteOldMonitorEvents(string server, string database, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@serverName", server);
            p.Add("@databaseName", database);
            p.Add("@correlationId", correlationId);

            // Cleanup runs against the named server and database, and the correlation ID is passed
            // through to the procedure.
            Execute(p, "Log_Monitor_DatabaseCleanup");
        }
        #endregion

        #region Resources
        /// <summary>
        /// Deletes Resources that marked as deleted
        /// </summary>
        public virtual void DeleteDeletedResources(Guid correlationId)
        {
            var p = new DynamicParameters();
            // The current user and the correlation ID are the only inputs, so the procedure alone
            // decides which resources count as marked deleted.
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_Resources_RemoveDeleted");
        }
        #endregion

        /// <summary>
        /// Returns the distinct resources linked to a monitor view, excluding any listed in
        /// ResourcesExcludedFromMessageViews for that view. A resource can be linked directly or
        /// through its source, application or category. Only resources whose Changed value is at or
        /// after From are kept. When no log databases are given, it returns an empty list without
        /// querying.
        /// </summary>
        public List<SearchResources> MonitorSearchResources(SearchParameters searchParameters, int monitorViewId)
        {
            if (searchParameters.LogDatabases == null || searchParameters.LogDatabases.Count == 0)
            {
                return new List<SearchResources>();
            }

            // This call may also move searchParameters.To to the end of its second; the error log
            // further down prints the adjusted value.
            var p = DefaultLogDateTimeParameters(searchParameters);
            p.Add("@monitorViewId", monitorViewId);

            // Declares and fills the table variable of excluded IDs. It must sit at the start of
            // the batch, because each UNION branch reads it in its NOT IN test.
            var ExcludedResourceIdTable = """
                DECLARE @excludedResources IntArrayTableType
                INSERT INTO @excludedResources SELECT[ResourceId] FROM[ResourcesExcludedFromMessageViews] WITH(NOLOCK) WHERE[MessageViewId] = @monitorViewId
                """;

            // The four branches cover direct resource links, links through a source, links through
            // an application and links through a category. UNION and the outer DISTINCT leave one
            // row per resource even when several routes reach it. IsDeleted is tested both in the
            // joins and in the WHERE clauses, so deleted parents or resources never qualify.
            string sqlQuery = $"""
                {ExcludedResourceIdTable}

                ;WITH [ResourcesPage] AS (
                    SELECT DISTINCT
                        R.*
                    FROM (
                        SELECT
                            R.[ResourceId],
                            R.[SourceId] AS [MonitorAgentId],
                            R.[CategoryId],
                            R.[ApplicationId]
                        FROM [ResourcesInMessageViews] RIMV
                        JOIN [Resources] R WITH (NOLOCK) ON (R.[ResourceId] = RIMV.[ResourceId] AND R.[IsDeleted]=0)
                        WHERE 
                            RIMV.[MessageViewId] = @monitorViewId
                            AND R.[IsDeleted] = 0
                            AND R.[Changed] >= @logDateTimeFrom
                            AND R.[ResourceId] NOT IN(SELECT[Value] AS[ResourceId] FROM @excludedResources)
                        UNION
                        SELECT
                            R.[ResourceId],
                            R.[SourceId] AS [MonitorAgentId],
                            R.[CategoryId],
                            R.[ApplicationId]
                        FROM [SourcesInMessageViews] SIMV
                        JOIN [Sources] S WITH (NOLOCK) ON (S.[SourceId] = SIMV.[SourceId] AND S.[IsDeleted]=0)
                        JOIN [Resources] R WITH (NOLOCK) ON (R.[SourceId] = S.[SourceId] AND R.[IsDeleted]=0)
                        WHERE 
                            SIMV.[MessageViewId] = @monitorViewId
                            AND S.[IsDeleted] = 0
                            AND R.[IsDeleted] = 0
                            AND R.[Changed] >= @logDateTimeFrom
                            AND R.[ResourceId] NOT IN(SELECT[Value] AS[ResourceId] FROM @excludedResources)
                        UNION
                        SELECT
                            R.[ResourceId],
                            R.[SourceId] AS [MonitorAgentId],
                            R.[CategoryId],
                            R.[ApplicationId]
                        FROM [ApplicationsInMessageViews] AIMV
                        JOIN [Applications] A WITH (NOLOCK) ON (A.[ApplicationId] = AIMV.[ApplicationId] AND A.[IsDeleted]=0)
                        JOIN [Resources] R WITH (NOLOCK) ON (R.[ApplicationId] = A.[ApplicationId] AND R.[IsDeleted]=0)
                        WHERE
                            AIMV.[MessageViewId] = @monitorViewId
                            AND A.[IsDeleted] = 0
                            AND R.[IsDeleted] = 0
                            AND R.[Changed] >= @logDateTimeFrom
                            AND R.[ResourceId] NOT IN(SELECT[Value] AS[ResourceId] FROM @excludedResources)
                        UNION
                        SELECT
                            R.[ResourceId],
                            R.[SourceId] AS [MonitorAgentId],
                            R.[CategoryId],
                            R.[ApplicationId]
                        FROM [CategoriesInMessageViews] CIMV
                        JOIN [Categories] C WITH (NOLOCK) ON (C.[CategoryId] = CIMV.[CategoryId] AND C.[IsDeleted]=0)
                        JOIN [Resources] R WITH (NOLOCK) ON (R.[CategoryId] = C.[CategoryId] AND R.[IsDeleted]=0)
                        WHERE 
                            CIMV.[MessageViewId] = @monitorViewId
                            AND C.[IsDeleted] = 0
                            AND R.[IsDeleted] = 0
                            AND R.[Changed] >= @logDateTimeFrom
                            AND R.[ResourceId] NOT IN(SELECT[Value] AS[ResourceId] FROM @excludedResources)
                    ) R
                )
                SELECT * FROM[ResourcesPage] AS R
                """;

            try
            {
                // The query runs as plain text with a 300-second timeout; see RawQuery_Resources.
                return RawQuery_Resources(sqlQuery, p);
            }
            catch (Exception ex)
            {
                // Writes a DECLARE header with the parameter values in front of the SQL, so the
                // failing statement can be pasted and run by hand.
                log.Error($"""
                    SQL Query failed: '
                    DECLARE @logDateTimeFrom DATETIME(2) = '{searchParameters.From}'
                    ,@logDateTimeTo DATETIME(2) = '{searchParameters.To}'
                    ,@monitorViewId INT = '{monitorViewId}'
                    {sqlQuery}
                    '
                    """, ex);
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Counts the search hits in each log database and the overall total. It returns zero with
        /// an empty list, without querying, when there are no log databases or no resources.
        /// </summary>
        public MonitorSearchCount MonitorSearchCount(SearchParameters searchParameters)
        {
            if (searchParameters.LogDatabases == null || searchParameters.LogDatabases.Count == 0 || searchParameters.Resources == null || searchParameters.Resources.Count == 0)
            {
                return new MonitorSearchCount
                {
                    TotalNumberOfItemsAvailable = 0,
                    SearchCountInLogDatabases = new List<MonitorSearchCountLogDatabase>()
                };
            }
            var p = DefaultLogDateTimeParameters(searchParameters);

            // This list is shared by every branch, so the filter parameters of all log databases
            // build up here before they are bound.
            var sqlParameters = new List<string>();

            // The helper gets this instance's connection string and user; it produces the FROM,
            // JOIN and WHERE text for each database.
            var helper = new MonitorSearchHelper(connectionString, currentUser);
            bool first = true;
            var sql = new StringBuilder();

            foreach (var logDatabase in searchParameters.LogDatabases)
            {
                var wheres = GetMonitorSearchWhereFilter(searchParameters, helper, logDatabase, true, sqlParameters);

                if (first)
                {
                    first = false;
                    // Each branch is wrapped in parentheses and every branch after the first is
                    // prefixed with UNION. For databases A, B and C the text is
                    // "(A)⏎UNION⏎(B)UNION⏎(C)"; the parentheses keep the tokens apart even without
                    // a newline.
                    sql.AppendLine($"({wheres})");
                }
                else
                {
                    sql.Append($"UNION{Environment.NewLine}({wheres})");
                }
            }

            // Adds the selected resources as a table parameter named "resources", bound together
            // with the filter parameters below.
            ResourcesIdsTableType.AddResourcesIdsTable(p, searchParameters.Resources, "resources", true);
            try
            {
                // Parameters are bound inside the try, so a failure here is also logged with the
                // SQL.
                AddParameters(p, sqlParameters);

                var totals = new MonitorSearchCount();
                var sqlString = sql.ToString();
                var result = RawQuery_Count(sqlString, p);
                // Each branch returns its LogDatabaseId, so UNION never merges counts from
                // different databases. Databases with no hits are dropped and the rest are summed;
                // for example, counts 5, 0 and 3 give two entries and a total of 8.
                totals.SearchCountInLogDatabases = result.Where(db => db.TotalNumberOfItemsAvailable > 0).ToList();
                totals.TotalNumberOfItemsAvailable = totals.SearchCountInLogDatabases.Sum(db => db.TotalNumberOfItemsAvailable);
                return totals;
            }
            catch (Exception ex)
            {
                log.Error($"""
                    SQL Query failed: '
                    DECLARE @logDateTimeFrom DATETIME(2) = '{searchParameters.From}'
                    ,@logDateTimeTo DATETIME(2) = '{searchParameters.To}'
                    {sql}
                    '
                    """, ex);
                throw;
            }
        }

        private List<SearchResources> RawQuery_Resources(string sql, DynamicParameters p)
        {
            using SqlConnection db = GetSqlConnection();
            // Runs the text query buffered with a 300-second timeout; the connection is disposed
            // when the method returns.
            return db.Query<SearchResources>(
                sql: sql,
                param: p,
                buffered: true,
                commandTimeout: 300,
                commandType: CommandType.Text
            ).ToList();
        }

        private List<MonitorSearchCountLogDatabase> RawQuery_Count(string sql, DynamicParameters p)
        {
            using SqlConnection db = GetSqlConnection();
            // Runs in the same way as RawQuery_Resources, with each row giving one database's
            // count and its LogDatabaseId.
            return db.Query<MonitorSearchCountLogDatabase>(
                sql: sql,
                param: p,
                buffered: true,
                commandTimeout: 300,
                commandType: CommandType.Text
            ).ToList();
        }

        private static DynamicParameters DefaultLogDateTimeParameters(SearchParameters searchParameters)
        {
            var p = new DynamicParameters();
            p.Add("@logDateTimeFrom", searchParameters.From, DbType.DateTimeOffset);

            // A To value with no fraction of a second is moved to the last tick of that second, so
            // the inclusive BETWEEN covers the whole second. For example, 12:00:05.0000000 plus
            // 9,999,999 ticks gives 12:00:05.9999999. After this change Millisecond is 999, so a
            // second call leaves To unchanged.
            if (searchParameters.To.Millisecond == 0 && searchParameters.To.Microseconds() == 0 && searchParameters.To.Nanoseconds() == 0)
            {
                searchParameters.To = searchParameters.To.AddTicks(9999999);
            }

            p.Add("@logDateTimeTo", searchParameters.To, DbType.DateTimeOffset);
            return p;
        }

        /// <summary>
        /// Returns one page of search hits from all the given log databases, newest first, with
        /// configuration details joined in. It returns an empty list without querying when no log
        /// databases are given.
        /// </summary>
        public List<MonitorSearchResultEvent> MonitorSearch(SearchParameters searchParameters, int monitorViewId)
        {
            if (searchParameters.LogDatabases == null || searchParameters.LogDatabases.Count == 0)
            {
                return new List<MonitorSearchResultEvent>();
            }

            var helper = new MonitorSearchHelper(connectionString, currentUser);

            //Generate SQL
            var p = DefaultLogDateTimeParameters(searchParameters);
            // The view ID is used in the outer query's LEFT JOINs to pick up this view's
            // ArtifactRenaming for each level.
            p.Add("@monitorViewId", monitorViewId);

            //Get filters.
            var sqlParameters = new List<string>();

            //Results per page
            int startOn = (searchParameters.NumberOfItems * (searchParameters.Page - 1)) + 1;
            // Page is 1-based. For example, 50 items on page 3 gives rows 101 to 150, and page 1
            // gives rows 1 to 50. Page 0 gives -49 to 0, which matches nothing because ROW_NUMBER
            // starts at 1.
            int endOn = (startOn - 1) + searchParameters.NumberOfItems;

            bool first = true;
            var sql = new StringBuilder();

            // LogDatabases has been checked above, as in the count and resource methods.
            foreach (var logDatabase in searchParameters.LogDatabases)
            {
                // Passing false selects the row form of the branch, which returns the event
                // columns and the four IDs the outer query joins on.
                var wheres = GetMonitorSearchWhereFilter(searchParameters, helper, logDatabase, false, sqlParameters);

                if (first)
                {
                    first = false;
                    sql.AppendLine($"({wheres})");
                }
                else
                {
                    sql.Append($"UNION{Environment.NewLine}({wheres})");
                }
            }

            // Rows from all databases are numbered together by LogDateTime, newest first, and the
            // requested range is then cut out. The inner joins to Resources and Sources come after
            // the numbering, so a page can hold fewer than NumberOfItems rows when a resource or
            // source is deleted. The column order matters: RawQuery_Select starts a new object at
            // ResourceId, MonitorAgentId, CategoryId and ApplicationId, so repeated names such as
            // ErrorCode or Name are told apart by position.
            var sqlQuery = $"""
                ;WITH [SearchResult] AS 
                    (SELECT ROW_NUMBER() OVER (ORDER BY [LogDateTime] DESC) AS [RowNumber], *
                FROM ({sql}) AS [SRLogs])
                SELECT 
                    SR.[MonitorEventId],
                    SR.[LogDateTime],
                    SR.[StatusCode],
                    SR.[ExpectedStatusCode],
                    SR.[ErrorCode],
                    SR.[LogText],
                    SR.[ReceiptStatus],
                    SR.[CreatedBy],
                    SR.[Created],
                    R.[ResourceId],
                    R.[Name],
                    RIMV.[ArtifactRenaming],
                    R.[Description],
                    R.[ErrorCode],
                    R.[StatusCode],
                    R.[LogText],
                    R.[WebSite],
                    R.[ExpectedOkStatusCode],
                    R.[ExpectedWarningStatusCode],
                    R.[ExpectedErrorStatusCode],
                    R.[ExpectedUnavailableStatusCode],
                    S.[SourceId] AS [MonitorAgentId],
                    S.[Name],
                    SIMV.[ArtifactRenaming],
                    S.[Description],
                    S.[Server],
                    S.[Environment],
                    S.[Version],
                    S.[AgentType],
                    S.[IsSupportingMetrics],
                    S.[IsSupportingDynamicValues],
                    S.[WebSite],
                    C.[CategoryId],
                    C.[Name],
                    CIMV.[ArtifactRenaming],
                    C.[Description],
                    C.[WebSite],
                    A.[ApplicationId],
                    A.[Name],
                    AIMV.[ArtifactRenaming],
                    A.[Description],
                    A.[WebSite]
                FROM 
                    [SearchResult] SR 
                    JOIN [Resources] R WITH (NOLOCK) ON (R.[ResourceId] = SR.[ResourceId] AND R.[IsDeleted]=0)
                    LEFT JOIN [ResourcesInMessageViews] RIMV WITH (NOLOCK) ON RIMV.[ResourceId] = SR.[ResourceId] AND RIMV.[MessageViewId] = @monitorViewId

                    JOIN [Sources] S WITH (NOLOCK) ON (S.[SourceId] = SR.[MonitorAgentId] AND S.[IsDeleted]=0)
                    LEFT JOIN [SourcesInMessageViews] SIMV WITH (NOLOCK) ON SIMV.[SourceId] = SR.[MonitorAgentId] AND SIMV.[MessageViewId] = @monitorViewId

                    LEFT JOIN [CategoriesInMessageViews] CIMV WITH (NOLOCK) ON CIMV.[CategoryId] = SR.[CategoryId] AND CIMV.[MessageViewId] = @monitorViewId
                    LEFT JOIN [Categories] C WITH (NOLOCK) ON (C.[CategoryId] = SR.[CategoryId] AND C.[IsDeleted]=0)

                    LEFT JOIN [ApplicationsInMessageViews] AIMV WITH (NOLOCK) ON AIMV.[ApplicationId] = SR.[ApplicationId] AND AIMV.[MessageViewId] = @monitorViewId
                    LEFT JOIN [Applications] A WITH (NOLOCK) ON (A.[ApplicationId] = SR.[ApplicationId] AND A.[IsDeleted]=0)
                WHERE [RowNumber] BETWEEN {startOn} AND {endOn}
                ORDER BY [SR].[RowNumber]
                """;

            // Resources is bound here without the null or empty check that MonitorSearchCount
            // makes.
            ResourcesIdsTableType.AddResourcesIdsTable(p, searchParameters.Resources, "resources", true);
            try
            {
                // This binds the filter parameters collected from every branch; it must happen
                // after the loop that built them.
                AddParameters(p, sqlParameters);

                return RawQuery_Select(sqlQuery, p);
            }
            catch (Exception ex)
            {
                // The header declares @monitorViewId and both date bounds so the logged statement
                // can be run as it stands.
                var errorString = $"""
                    SQL Query failed: '
                    DECLARE @monitorViewId INT = {monitorViewId}
                    ,@logDateTimeFrom DATETIME2(7) = '{searchParameters.From}'
                    ,@logDateTimeTo DATETIME2(7) = '{searchParameters.To}'
                    {sqlQuery}
                    '
                    """;
                log.Error(errorString, ex);
                throw;
            }
        }

        /// <summary>
        /// Builds the SELECT for one log database. isCount picks between a count row and event
        /// rows, and the database ID is written into the text as a literal column so each row shows
        /// its source. The column list uses the aliases ME and RT, which are not declared here, so
        /// the text from GetIMLogDatabase_MonitorEvents and JoinResources must supply them.
        /// </summary>
        private static StringBuilder GetMonitorSearchWhereFilter(SearchParameters searchParameters, MonitorSearchHelper helper, LogDatabase logDatabase, bool isCount, List<string> parameters)
        {
            var sql = new StringBuilder();
            if (isCount)
            {
                // With GroupBy set, every joined row is counted; without it, each distinct
                // MonitorEventId is counted once.
                if (searchParameters.GroupBy != null && searchParameters.GroupBy.Count > 0)
                {
                    sql.Append($"SELECT COUNT_BIG(1) [TotalNumberOfItemsAvailable], {logDatabase.LogDatabaseId} AS [LogDatabaseId]");
                }
                else
                {
                    sql.Append($"SELECT COUNT_BIG(DISTINCT [ME].[MonitorEventId]) AS [TotalNumberOfItemsAvailable], {logDatabase.LogDatabaseId} AS [LogDatabaseId]");
                }
            }
            else
            {
                // DISTINCT collapses the duplicates that joins can produce for one event within
                // this database.
                sql.Append($"SELECT DISTINCT {logDatabase.LogDatabaseId} AS [LogDatabaseId]," +
                    "RT.[ResourceId],RT.[MonitorAgentId],RT.[CategoryId],RT.[ApplicationId],ME.[MonitorEventId],ME.[LogDateTime],ME.[StatusCode],ME.[ExpectedStatusCode],ME.[ErrorCode],ME.[LogText],ME.[ReceiptStatus],ME.[CreatedBy],ME.[Created]");
            }

            sql.Append($" FROM {helper.GetIMLogDatabase_MonitorEvents(logDatabase)}");

            sql.Append(helper.JoinResources(logDatabase, searchParameters));

            // The extra join to Resources as R is added only if some filter, searched recursively
            // through FilterGroups, has a ResourceDetailId other than null, 1 or 7.
            var hasResourceJoin = helper.RecursiveContains(searchParameters.FilterGroups, (Filter f) =>
            {
                if (f.ResourceDetailId != null && f.ResourceDetailId != 1 && f.ResourceDetailId != 7)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            });

            if (hasResourceJoin)
            {
                sql.Append($"{Environment.NewLine} JOIN Resources AS [R] WITH (NOLOCK) ON ([R].[ResourceId] = [RT].[ResourceId] AND [R].[IsDeleted]=0)");
            }

            // The date bounds come from DefaultLogDateTimeParameters. The helper then appends the
            // remaining conditions and adds their parameters to the shared list.
            sql.Append($"{Environment.NewLine}WHERE [ME].[LogDateTime] BETWEEN @logDateTimeFrom AND @logDateTimeTo");
            sql.Append(helper.AddWhereCauseFilters(searchParameters, logDatabase, parameters));

            return sql;
        }

        /// <summary>
        /// Runs a stored procedure and builds events from the multi-mapped rows. Rows are grouped
        /// only while consecutive rows share a MonitorEventId, so IDs 7, 7, 8 give two events, but
        /// 7, 8, 7 give three.
        /// </summary>
        private List<MonitorEvent> Query(DynamicParameters p, string procedureName)
        {
            MonitorEvent monitorEvent = null;
            var monitorEvents = new List<MonitorEvent>();
            Resource currentResource = null;

            // The map delegate builds the result through its side effects on these locals; the
            // sequence Dapper returns is discarded.
            using (SqlConnection db = GetSqlConnection())
            {
                db.Query<MonitorEvent, Resource, MonitorAgent, Category, Application, MonitorEvent>(
                    sql: procedureName,
                    map: (m, r, s, c, a) =>
                    {
                        if (monitorEvent == null || monitorEvent.MonitorEventId != m.MonitorEventId)
                        {
                            // A new event gets an empty Resource so that the ResourceId comparison
                            // below has something to read before a real resource is attached.
                            m.Resource = new Resource();
                            monitorEvents.Add(m);
                            monitorEvent = m;
                        }

                        // A resource differing from the attached one replaces it and gets empty
                        // source, category and application objects, so the ID checks that follow
                        // can read them.
                        if (r != null && monitorEvent.Resource.ResourceId != r.ResourceId)
                        {
                            currentResource = r;
                            currentResource.MonitorAgent = new MonitorAgent();
                            currentResource.Category = new Category();
                            currentResource.Application = new Application();

                            monitorEvent.Resource = currentResource;
                        }

                        // Each part is replaced only when this row has one with a different ID
                        // from the one already attached.
                        if (s != null && currentResource.MonitorAgent.MonitorAgentId != s.MonitorAgentId)
                        {
                            currentResource.MonitorAgent = s;
                        }

                        if (c != null && currentResource.Category.CategoryId != c.CategoryId)
                        {
                            currentResource.Category = c;
                        }

                        if (a != null && currentResource.Application.ApplicationId != a.ApplicationId)
                        {
                            currentResource.Application = a;
                        }

                        return monitorEvent;
                    },
                    param: p,
                    splitOn: "ResourceId,MonitorAgentId,CategoryId,ApplicationId",
                    commandType: CommandType.StoredProcedure
                );
            }
            // Events appear in the order their first row arrived from the procedure.
            return monitorEvents;
        }

        /// <summary>
        /// Folds rows from the search query the same way Query does. Here the source, category and
        /// application are taken as they come and can be null when the LEFT JOINs find no match.
        /// Later rows for the same event change nothing unless they carry a different resource ID.
        /// </summary>
        private List<MonitorSearchResultEvent> RawQuery_Select(string sql, DynamicParameters p)
        {
            MonitorSearchResultEvent monitorEvent = null;
            var monitorEvents = new List<MonitorSearchResultEvent>();
            Resource currentResource = null;

            using (SqlConnection db = GetSqlConnection())
            {
                db.Query<MonitorSearchResultEvent, Resource, MonitorAgent, Category, Application, MonitorSearchResultEvent>(
                    sql: sql,
                    map: (m, r, s, c, a) =>
                    {
                        if (monitorEvent == null || monitorEvent.MonitorEventId != m.MonitorEventId)
                        {
                            m.Resource = new Resource();
                            monitorEvents.Add(m);
                            monitorEvent = m;
                        }

                        if (r != null && monitorEvent.Resource.ResourceId != r.ResourceId)
                        {
                            currentResource = r;
                            currentResource.MonitorAgent = s;
                            currentResource.Category = c;
                            currentResource.Application = a;

                            monitorEvent.Resource = currentResource;
                        }

                        return monitorEvent;
                    },
                    param: p,
                    splitOn: "ResourceId,MonitorAgentId,CategoryId,ApplicationId",
                    commandType: CommandType.Text
                );
            }
            return monitorEvents;
        }

        /// <summary>
        /// Returns one entry per resource from a procedure with four result sets, read in this
        /// order: resources, events in the range, previous events and next events. Only resources
        /// that appear in at least one event set get an entry.
        /// </summary>
        public List<MonitorEventInTimeSpan> SelectAllBetweenTimes(List<LogDatabase> logDatabases, DateTime from, DateTime to, int? resourceId = null, int? monitorViewId = null, string resourceName = null)
        {
            var result = new Dictionary<int, MonitorEventInTimeSpan>();

            var p = new DynamicParameters();
            // The log databases go in as a table parameter named "logDatabases"; optional filters
            // left null are sent as null.
            DatabaseArrayTableType.AddDatabaseTable(p, logDatabases, "logDatabases");
            p.Add("@fromDateTime", from);
            p.Add("@toDateTime", to);
            p.Add("@resourceId", resourceId);
            p.Add("@monitorViewId", monitorViewId);
            p.Add("@resourceName", resourceName);

            Dictionary<int?, Resource> resources;

            using (SqlConnection db = GetSqlConnection())
            {
                // The grid reader must be read in the procedure's result-set order while the
                // connection is still open.
                var multi = db.QueryMultiple("Log_MonitorEvents_SelectBetweenTimes", p, commandType: CommandType.StoredProcedure);

                // ToDictionary throws if the first result set contains the same ResourceId twice.
                resources = multi.Read<Resource>().ToDictionary(r => r.ResourceId);

                //Note: These return a list of integers.
                multi.Read<MonitorEvent, int, int>(AddEvent, "ResourceId").ToList();
                // The columns from ResourceId onward bind to the int argument. Each map call
                // returns 1, which is thrown away; the work is done on the result dictionary.
                multi.Read<MonitorEvent, int, int>(SetPrevious, "ResourceId").ToList();
                multi.Read<MonitorEvent, int, int>(SetNext, "ResourceId").ToList();
            }


            // The local functions below are still usable here because C# local functions can be
            // declared after the return statement.
            return result.Values.ToList();

            MonitorEventInTimeSpan GetOrAddTimeSpan(int rId)
            {
                if (!result.ContainsKey(rId))
                {
                    // If an event refers to a resource missing from the first result set,
                    // resources[rId] throws KeyNotFoundException.
                    result[rId] = new MonitorEventInTimeSpan { Resource = resources[rId], List = new List<MonitorEvent>() };
                }

                return result[rId];
            }

            int AddEvent(MonitorEvent e, int rId)
            {
                GetOrAddTimeSpan(rId).List.Add(e);
                return 1;
            }

            int SetPrevious(MonitorEvent e, int rId)
            {
                // When several rows for the same resource arrive, each one overwrites the last, so
                // the final row wins; SetNext below behaves the same way.
                GetOrAddTimeSpan(rId).Previous = e;
                return 1;
            }

            int SetNext(MonitorEvent e, int rId)
            {
                GetOrAddTimeSpan(rId).Next = e;
                return 1;
            }
        }
    }
}
