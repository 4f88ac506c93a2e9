/*
 * Builds and runs SQL Server searches over one or more log databases. It returns paged event
 * lists, grouped results and counts, and also single-event details with their search field values.
 * The flow-search methods build one filtered SELECT per log database through
 * GetFlowSearchWhereFilter and join them with UNION. They wrap that union in grouping and paging
 * SQL from FlowSearchHelper, and bind the parameters collected along the way just before
 * execution. The tracked-message methods instead pass SQL fragments as arguments to stored
 * procedures, and row-mapping methods fold flat joined rows back into nested objects, which needs
 * rows of one event or group to arrive next to each other.
 */
using Dapper;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Common.Sql.DAL.Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.Log.Helpers;
using VALRITO.Libraries.Model.Api.v4.FlowEventDetails;
using VALRITO.Libraries.Model.Api.v4.FlowSearchResult;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Model.Log.Search;
using log4net;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace VALRITO.Libraries.DAL.Log
{
	/// <summary>
	/// Inherits DataAccess, which supplies connectionString, currentUser, GetSqlConnection,
	/// AddParameters and Count used below.
	/// </summary>
	public class LogSearch : DataAccess
	{
		/// <summary>
		/// One logger shared by all instances. Every failed flow search writes its SQL here at
		/// error level before rethrowing, and the tracked-message methods write their
		/// stored-procedure calls at debug level.
		/// </summary>
		internal static readonly ILog log = LogManager.GetLogger("DAL LogSearch");

		/// <summary>
		/// Both values go to the base class, and the flow-search methods also pass them to each
		/// FlowSearchHelper they create.
		/// </summary>
		public LogSearch(string connectionString, string currentUser) : base(connectionString, currentUser) { }

		/// <summary>
		/// Counts distinct matching events per log database and in total, keeping only databases
		/// with at least one hit. It works on the narrow count form of each database SELECT. When
		/// grouping is requested it counts over the grouped SearchResult, so post-group and
		/// group-size filters also apply.
		/// </summary>
		public FlowSearchCount FlowSearchCount(SearchParameters searchParameters)
		{
			// With no databases there is nothing to UNION, so a zero result returns without
			// opening a connection.
			if (searchParameters.LogDatabases == null || searchParameters.LogDatabases.Count == 0)
			{
				return new FlowSearchCount()
				{
					TotalNumberOfItemsAvailable = 0,
					SearchCountInLogDatabases = new List<FlowSearchCountLogDatabase>(),
				};
			}
			// Also widens searchParameters.To to the end of its second; see
			// DefaultLogDateTimeParameters.
			var p = DefaultLogDateTimeParameters(searchParameters);

			// Filled by the helper calls below for every database, and bound into p only by
			// AddParameters in the try block, so all SQL must be built before binding.
			var parameters = new List<string>();
			var helper = new FlowSearchHelper(connectionString, currentUser);

			var logDatabaseCount = 0;
			var unionedSqlData = string.Empty;
			// Each database adds one parenthesised SELECT; the first stands alone and later ones
			// are prefixed by UNION. For databases 1 and 2 the text becomes
			// "(sql1)\r\nUNION\r\n(sql2)". Every row carries its LogDatabaseId, so UNION keeps
			// rows from different databases apart while removing exact duplicates.
			foreach (var logDatabase in searchParameters.LogDatabases)
			{
				// isCount true selects only the id, time and sequence columns, plus
				// MessageTypeName and any group filter columns, which is all the counting needs.
				var sql = GetFlowSearchWhereFilter(searchParameters, helper, logDatabase, parameters, true, out _);

				if (logDatabaseCount == 0)
				{
					unionedSqlData = string.Format("({0})\r\n", sql);
				}
				else
				{
					unionedSqlData = string.Format("{0}UNION\r\n({1})", unionedSqlData, sql);
				}
				logDatabaseCount++;
			}
			var groupBy = string.Empty;
			// A non-empty group-by means the count must run over the grouped result rather than
			// the raw union.
			var groupByString = helper.GetGroupBy(searchParameters, false, out _, out _, false, false);
			if (!string.IsNullOrEmpty(groupByString))
			{
				var whereSql = GetPostGroupFilters(searchParameters, helper, null, parameters);
				var selectjoin = helper.GetPostGroupValues(searchParameters, false, true);

				var filterCountGroupSql = string.Empty;
				// From and To both zero means no group-size filter. Otherwise a group is kept only
				// when its highest GroupRowNumber lies in the range; with From 2 and To 5, a group
				// whose highest GroupRowNumber is 7 is dropped.
				if (searchParameters.GroupCountFilter.From != 0 || searchParameters.GroupCountFilter.To != 0)
				{
					filterCountGroupSql = $"WHERE ((SELECT MAX([SR].[GroupRowNumber]) FROM [SearchResult] [SR] WHERE [SR].[GroupNumber] = [E].[GroupNumber]) BETWEEN {searchParameters.GroupCountFilter.From} AND {searchParameters.GroupCountFilter.To})";
				}
				// The appended SELECT reads [SearchResult], which has to be defined by this
				// grouped statement, so the appended text must follow it directly.
				groupBy = helper.StandardGroupedSelect(groupByString, selectjoin, whereSql, null, "[SR].*", unionedSqlData);

				groupBy += @"
SELECT
    COUNT_BIG(DISTINCT [EventId]) AS [TotalNumberOfItemsAvailable],
    [LogDatabaseId]
FROM [SearchResult] E
" + filterCountGroupSql + @"
GROUP BY [LogDatabaseId]"
;
			}
			else
			{
				// Without grouping, distinct events are counted straight from the union, one row
				// per database.
				groupBy = @"
SELECT 
    COUNT_BIG(DISTINCT [EventId]) AS [TotalNumberOfItemsAvailable],
    [LogDatabaseId]
FROM (" + unionedSqlData + @") AS [SRLogs]
GROUP BY [LogDatabaseId]";
			}

			try
			{
				AddParameters(p, parameters);
				var fsc = new FlowSearchCount();
				var result = RawQuery_Count(groupBy, p);
				// Databases with zero hits are dropped, and the total is the sum of the
				// per-database counts, so an EventId found in two databases is counted in each.
				fsc.SearchCountInLogDatabases = result
					.Where(db => db.TotalNumberOfItemsAvailable > 0)
					.ToList();
				fsc.TotalNumberOfItemsAvailable = fsc.SearchCountInLogDatabases.Sum(db => db.TotalNumberOfItemsAvailable);
				return fsc;
			}
			catch (Exception ex)
			{
				// The logged text declares the two date parameters with their values and appends
				// the union SQL, so it reads as a script. throw; rethrows the original exception
				// with its stack trace.
				var error = string.Format(@"SQL Query failed: '
DECLARE @logDateTimeFrom DATETIMEOFFSET(7) = '{0}'
,@logDateTimeTo DATETIMEOFFSET(7) = '{1}'
{2}
'", searchParameters.From, searchParameters.To, unionedSqlData);
				log.Error(error, ex);
				throw;
			}
		}

		/// <summary>
		/// Returns one page of matching events with their first search field values, value counts
		/// per field and comments. One batch does the work: the paged event ids go into a table
		/// variable, full event rows are read back per database by joining that table, and three
		/// more result sets follow. QueryMultiple reads the four sets in that same order.
		/// </summary>
		public List<FlowSearchResultEvent> FlowSearch(SearchParameters searchParameters)
		{
			var helper = new FlowSearchHelper(connectionString, currentUser);
			var p = DefaultLogDateTimeParameters(searchParameters);

			var parameters = new List<string>();
			// Set by the last GetFlowSearchWhereFilter call. When true, the MessageTypeName column
			// is carried through the table variable and the outer selects.
			var wherePart = false;

			// One-based row range of the requested page: NumberOfItems 50 and Page 3 give from 101
			// and to 150, and Page 1 gives 1 to NumberOfItems.
			var from = (searchParameters.NumberOfItems * (searchParameters.Page - 1)) + 1;
			var to = from - 1 + searchParameters.NumberOfItems;

			var logDatabaseCount = 0;
			var unionedSqlData = string.Empty;
			foreach (var logDatabase in searchParameters.LogDatabases)
			{
				var sql = GetFlowSearchWhereFilter(searchParameters, helper, logDatabase, parameters, false, out wherePart);

				if (logDatabaseCount == 0)
				{
					unionedSqlData = string.Format("({0})\r\n", sql);
				}
				else
				{
					unionedSqlData = string.Format("{0}UNION\r\n({1})", unionedSqlData, sql);
				}
				logDatabaseCount++;
			}

			// Only the select list is used here; the second output is discarded.
			helper.GetAllFieldsInResult(wherePart, out string selectSql, out _, null);

			// Unset or non-positive limits fall back to 10 values per field and 10 comments per
			// event.
			var numberOfSearchFieldValues = DefaultIfNull(searchParameters.NumberOfSearchFieldValues, 10);
			var numberOfEventComments = DefaultIfNull(searchParameters.NumberOfEventComments, 10);

			// Both helpers are told to read event ids from the @result table variable that the
			// batch fills below.
			var searchValues = helper.GetWithSearchValuesToDisplay(searchParameters.LogDatabases, searchParameters.SearchFieldsToDisplay, "@result", false);
			var eventComments = helper.GetWithCommentsToDisplay(searchParameters.LogDatabases, searchParameters.EventCommentsToDisplay, "@result", false);

			var groupByString = helper.GetGroupBy(searchParameters, false, out _, out _, false, false);
			var whereTypeGroupSQL = GetPostGroupFilters(searchParameters, helper, null, parameters);
			var selectJoinPostGroup = helper.GetPostGroupValues(searchParameters, false, true);

			var orderBySql = GetSortOrderString(searchParameters);

			// These add the column to the @result declaration and to every insert and select that
			// reads it, so all of them must agree.
			var messageTypeNameTypeSqlSelect = wherePart ? ", [MessageTypeName] NVARCHAR(256)" : "";
			var messageTypeNameTypeSqlSelect2 = wherePart ? ", [MessageTypeName]" : "";

			// First part of the batch: declare @result, build the grouped SearchResult, and number
			// its rows by LogDateTime in the chosen direction, then SequenceNo descending. The
			// distinct event ids within from..to are kept. The trailing "SELECT * FROM (" is
			// closed by the text added after the loop.
			var sqlParameterList = new List<string>
			{
				$@"
DECLARE @result TABLE ([EventId] UNIQUEIDENTIFIER, [LogDatabaseId] INT{messageTypeNameTypeSqlSelect})

{helper.StandardGroupedSelect(groupByString, selectJoinPostGroup, whereTypeGroupSQL, orderBySql, "[SR].[EventId], [SR].[LogDatabaseId], SR.[LogDateTime], SR.[SequenceNo]" + messageTypeNameTypeSqlSelect2, unionedSqlData)}

,[SearchResult_Outer] AS (
    SELECT 
        *,
        ROW_NUMBER() OVER(ORDER BY[LogDateTime] {orderBySql}, [SequenceNo] DESC) AS [RowNumber] 
    FROM [SearchResult] SR
)
INSERT INTO @result 
    SELECT DISTINCT [EventId], [LogDatabaseId]{messageTypeNameTypeSqlSelect2}
    FROM [SearchResult_Outer]
    WHERE [RowNumber] BETWEEN {from} AND {to}

SELECT * FROM ("
			};

			var queryParamUnionExists = true;
			// One SELECT per database joins @result to that database's events table; the flag puts
			// UNION before every SELECT except the first.
			foreach (var logDatabase in searchParameters.LogDatabases)
			{
				if (!queryParamUnionExists)
				{
					sqlParameterList.Add($"UNION");
				}
				queryParamUnionExists = false;		// after first database

				// In this outer select, LogDatabaseId and MessageTypeName come from @result,
				// aliased E, so the helper's SR references to them are rewritten.
				var selectOuterSql = selectSql.Replace("[SR].[LogDatabaseId]", "[E].[LogDatabaseId]");
				selectOuterSql = selectOuterSql.Replace("[SR].[MessageTypeName]", "[E].[MessageTypeName]");
				sqlParameterList.Add("SELECT " + selectOuterSql + " FROM @result E");

				sqlParameterList.Add("JOIN " + helper.GetLogDatabase_Events(logDatabase, "SR") + " ON (SR.[EventId]=E.[EventId])");
			}

			// Closes the derived table and orders events the way the paging did. Three result sets
			// follow: search field values up to numberOfSearchFieldValues by SearchValueNumber,
			// value counts per event and field, and comments up to numberOfEventComments by
			// EventCommentNumber. Their order must match the Read calls below.
			sqlParameterList.Add($@") E
    ORDER BY [LogDateTime] {orderBySql}, [SequenceNo] DESC;
    
    -- get search fields
    ;WITH [SFV] AS ({searchValues}) 
    SELECT * FROM [SFV] WHERE [SFV].[SearchValueNumber] BETWEEN 1 AND {numberOfSearchFieldValues};
    
    -- get number of search fields
    ;WITH [SFV] AS ({searchValues})
    SELECT [EventId], [SearchFieldId], COUNT(*) AS [TotalNumberOfValues]
    FROM [SFV]
    GROUP BY [SFV].[EventId], SFV.[SearchFieldId]

    -- get event comments
    ;WITH [EC] AS ({eventComments}) 
    SELECT * FROM [EC] WHERE [EC].[EventCommentNumber] BETWEEN 1 AND {numberOfEventComments};");

			var query = string.Join("\r\n", sqlParameterList);

			try
			{
				AddParameters(p, parameters);

				// Command timeout is 300 seconds, and the sets are read as events, values, counts,
				// comments, matching the batch order.
				using (var conn = GetSqlConnection())
				using (var multi = conn.QueryMultiple(query, p, null, 300, CommandType.Text))
				{
					var result = multi.Read<FlowSearchResultEvent>().ToList();
					// Children are attached by EventId, and rows whose EventId is not in this page
					// are skipped. ToDictionary needs each EventId to appear only once in the
					// event set.
					var eventDictionary = result.ToDictionary(e => e.EventId, e => e);

					// Every event gets empty lists first, so events without values or comments
					// return empty lists rather than null.
					foreach (var e in result)
					{
						e.SearchFieldValues = new List<SearchFieldValue>();
						e.SearchFieldValuesCount = new List<FlowSearchResultSearchFieldValuesCount>();
						e.Comments = new List<Comment>();
					}

					// SearchFieldValueInEvent is a SearchFieldValue with an EventId, and it is
					// stored in the list as a plain SearchFieldValue.
					var searchFieldValues = multi.Read<SearchFieldValueInEvent>();
					foreach (var sfv in searchFieldValues)
					{
						if (eventDictionary.TryGetValue(sfv.EventId, out var evt))
						{
							evt.SearchFieldValues.Add(sfv);
						}
					}

					var searchFieldValuesCount = multi.Read<SearchFieldValueInEventCount>();
					foreach (var sfvc in searchFieldValuesCount)
					{
						if (eventDictionary.TryGetValue(sfvc.EventId, out var evt))
						{
							evt.SearchFieldValuesCount.Add(sfvc);
						}
					}

					var comments = multi.Read<Comment>();
					foreach (var c in comments)
					{
						if (eventDictionary.TryGetValue(c.EventId, out var evt))
						{
							evt.Comments.Add(c);
						}
					}

					return result;
				}
			}
			catch (Exception ex)
			{
				var error = string.Format(@"SQL Query failed: '
DECLARE @logDateTimeFrom DATETIMEOFFSET(7) = '{0}'
,@logDateTimeTo DATETIMEOFFSET(7) = '{1}'
{2}
'", searchParameters.From, searchParameters.To, unionedSqlData);
				log.Error(error, ex);
				throw;
			}
		}

		/// <summary>
		/// Returns the SQL direction for the time ordering. Only a first OrderBy entry with Id 1
		/// and Type Basic can change it; any other setup, including a null or empty list, gives
		/// "DESC". Any Sort other than Descending gives "ASC".
		/// </summary>
		private string GetSortOrderString(SearchParameters searchParameters)
		{
			var sort = SearchSort.Descending;
			if (searchParameters.OrderBy != null && searchParameters.OrderBy.Count > 0)
			{
				var firstOrderProperty = searchParameters.OrderBy[0];
				if (firstOrderProperty.Id == 1 && firstOrderProperty.Type == FilterType.Basic)
				{
					sort = firstOrderProperty.Sort;
				}
			}

			if (sort != SearchSort.Descending)
			{
				return "ASC";
			}
			return "DESC";
		}

		/// <summary>
		/// Returns the helper's post-group filter only when both GroupBy and PostGroupFilterGroups
		/// are non-empty, and an empty string otherwise, so ungrouped searches get no post-group
		/// conditions. All callers pass null for logDatabase.
		/// </summary>
		private string GetPostGroupFilters(SearchParameters searchParameters, FlowSearchHelper helper, LogDatabase logDatabase, List<string> parameters)
		{
			if (searchParameters.GroupBy != null && searchParameters.GroupBy.Count > 0
				&& searchParameters.PostGroupFilterGroups != null && searchParameters.PostGroupFilterGroups.Count > 0)
			{
				return helper.GetPostGroupFilters(searchParameters, logDatabase, parameters);
			}
			return string.Empty;
		}

		/// <summary>
		/// Builds one database's SELECT ... FROM ... WHERE text. The list form (isCount false)
		/// starts with "SELECT DISTINCT &lt;id&gt; AS [LogDatabaseId]" followed by the group filter
		/// columns. The count form puts the group filter columns first and LogDatabaseId last.
		/// Joins for search fields, comments, message type name and, when requested, transport
		/// contracts follow, then the time window and the id filters.
		/// </summary>
		private static StringBuilder GetFlowSearchWhereFilter(SearchParameters searchParameters, FlowSearchHelper helper, LogDatabase logDatabase, List<string> parameters, bool isCount, out bool includeMessageTypeName)
		{
			var sb = new StringBuilder();

			// Called first because its out value decides whether MessageTypeName joins the column
			// lists below; its join text is appended after the other joins.
			var messageTypeNameJoin = helper.JoinMessageTypeName(searchParameters, out includeMessageTypeName);

			// must be in this order (E.EventId, E.LogDateTime, E.SequenceNo)
			if (!isCount)
			{
				var select = new List<string> { "EventId", "LogDateTime", "SequenceNo", "AgentSourceId", "EventNumber", "LogText", "LogStatusId", "IsDeleted", "ServiceInstanceActivityId", "ServiceInstanceSequenceNo", "ProcessingMachineName", "ProcessName", "ProcessingModuleName", "ProcessingModuleType", "ProcessingTime", "ApplicationInterchangeId", "LocalInterchangeId", "EndPointURI", "EndPointName", "EndPointDirection", "EndPointId", "EventDirection", "MessageGuid", "NumberOfMessageBodies", "MessageTypeId", "OriginalMessageTypeName", "Size", "ProcessingState", "CreatedBy" };
				if (includeMessageTypeName)
				{
					select.Add("MessageTypeName");
				}
				// The database id is written as a literal, so every row of the union says which
				// database it came from.
				sb.Append(string.Format("SELECT DISTINCT {0} AS [LogDatabaseId]", logDatabase.LogDatabaseId));

				// The column names are handed to the helper, and whatever text it returns becomes
				// the rest of the column list; an empty return leaves only LogDatabaseId.
				var groupFilters = helper.AddGroupFilters(searchParameters, select);
				if (!string.IsNullOrEmpty(groupFilters))
				{
					sb.Append(",");
					sb.Append(groupFilters);
				}
			}
			else
			{
				var select = new List<string>() { "EventId", "LogDateTime", "SequenceNo" };
				if (includeMessageTypeName)
				{
					select.Add("MessageTypeName");
				}
				sb.Append("SELECT ");
				// Here the comma goes after the helper text because LogDatabaseId comes last; an
				// empty return gives "SELECT <id> AS [LogDatabaseId]".
				var groupFilters = helper.AddGroupFilters(searchParameters, select);
				if (!string.IsNullOrEmpty(groupFilters))
				{
					sb.Append(groupFilters);
					sb.Append(",");
				}
				sb.Append($"{logDatabase.LogDatabaseId} AS [LogDatabaseId]");
			}

			sb.Append(" FROM " + helper.GetLogDatabase_Events(logDatabase, "E"));
			sb.Append(helper.JoinSearchFields(logDatabase, searchParameters));
			sb.Append(helper.JoinEventComment(logDatabase, searchParameters));
			sb.Append(messageTypeNameJoin);

			// The contract table joins only when the event's endpoint and message type both map to
			// the same contract. The IN filter added later then rejects rows where these left
			// joins found no contract, since NULL never matches IN.
			if (searchParameters.TransportContracts != null && searchParameters.TransportContracts.Count > 0)
			{
				sb.Append($@"
LEFT JOIN [EndpointsInTransportContracts] AS [EPITC] WITH (NOLOCK) ON EPITC.[EndPointId] = [E].[EndPointId]
LEFT JOIN [MessageTypesInTransportContracts] AS [MTITC] WITH (NOLOCK) ON MTITC.[MessageTypeId] = [E].[MessageTypeId]
LEFT JOIN [TransportContracts] AS [TC] WITH (NOLOCK) ON TC.[TransportContractId] = EPITC.[TransportContractId] AND TC.[TransportContractId] = MTITC.[TransportContractId]");
			}

			// Always applied, using the bounds from DefaultLogDateTimeParameters.
			sb.Append(@"
WHERE [E].[LogDateTime] BETWEEN @logDateTimeFrom AND @logDateTimeTo");

			// One condition per group-by entry, taken from the helper, is appended to the WHERE.
			if (searchParameters.GroupBy != null)
			{
				foreach (var gb in searchParameters.GroupBy)
				{
					sb.Append(helper.ExcludeNullValues(gb));
				}
			}

			if (searchParameters.TransportContracts != null && searchParameters.TransportContracts.Count > 0)
			{
				// Sorting ids descending and folding with next + "," + acc gives an ascending
				// list: ids 3, 7, 5 sort to 7, 5, 3 and fold to "3,5,7". Aggregate needs at least
				// one item, which the Count check guarantees. The endpoint, message type and log
				// agent lists below use the same pattern.
				sb.Append(" AND [TC].[TransportContractId] IN (" + searchParameters.TransportContracts.OrderByDescending(tc => tc.TransportContractId).Select(tc => tc.TransportContractId.ToString()).Aggregate((tc, next) => next + "," + tc) + ")");
			}
			if (searchParameters.EndPoints != null && searchParameters.EndPoints.Count > 0)
			{
				sb.Append(" AND [E].[EndPointId] IN (" + searchParameters.EndPoints.OrderByDescending(ep => ep.EndPointId).Select(ep => ep.EndPointId.ToString()).Aggregate((ep, next) => next + "," + ep) + ")");
			}
			if (searchParameters.MessageTypes != null && searchParameters.MessageTypes.Count > 0)
			{
				sb.Append(" AND [E].[MessageTypeId] IN (" + searchParameters.MessageTypes.OrderByDescending(mt => mt.MessageTypeId).Select(mt => mt.MessageTypeId.ToString()).Aggregate((mt, next) => next + "," + mt) + ")");
			}
			if (searchParameters.LogAgents != null && searchParameters.LogAgents.Count > 0)
			{
				sb.Append(" AND [E].[AgentSourceId] IN (" + searchParameters.LogAgents.OrderByDescending(las => las.LogAgentValueId).Select(las => las.LogAgentValueId.ToString()).Aggregate((las, next) => next + "," + las) + ")");
			}
			// Last come the helper's search-field filters, which receive the shared parameters
			// list.
			sb.Append(helper.AddWhereClauseFilters(searchParameters, logDatabase, parameters));
			return sb;
		}

		/// <summary>
		/// Counts groups and events per log database and in total for a grouped search. The SQL
		/// returns one row per database plus a total row marked with LogDatabaseId -1, and the two
		/// are split apart after the query.
		/// </summary>
		public FlowSearchCountGroupBy FlowSearchCount_GroupBy(SearchParameters searchParameters)
		{
			if (searchParameters.LogDatabases == null || searchParameters.LogDatabases.Count == 0)
			{
				return new FlowSearchCountGroupBy()
				{
					TotalNumberOfItemsAvailable = 0,
					SearchCountInLogDatabases = new List<FlowSearchCountLogDatabaseGroupBy>(),
				};
			}
			var result = new FlowSearchCountGroupBy();
			var p = DefaultLogDateTimeParameters(searchParameters);

			var parameters = new List<string>();
			var helper = new FlowSearchHelper(connectionString, currentUser);

			var logDatabaseCount = 0;
			var unionedSqlData = string.Empty;
			foreach (var logDatabase in searchParameters.LogDatabases)
			{
				var sql = GetFlowSearchWhereFilter(searchParameters, helper, logDatabase, parameters, true, out _);

				if (logDatabaseCount == 0)
				{
					unionedSqlData = string.Format("({0})\r\n", sql);
				}
				else
				{
					unionedSqlData = string.Format("{0}UNION\r\n({1})", unionedSqlData, sql);
				}
				logDatabaseCount++;
			}

			var groupByString = helper.GetGroupBy(searchParameters, false, out _, out _, false, false);
			var whereSql = GetPostGroupFilters(searchParameters, helper, null, parameters);
			var selectjoin = helper.GetPostGroupValues(searchParameters, false, true);

			var filterCountGroupSql = string.Empty;
			// Same group-size range as in FlowSearchCount; both bounds zero disables it.
			if (searchParameters.GroupCountFilter.From != 0 || searchParameters.GroupCountFilter.To != 0)
			{
				filterCountGroupSql = $"((SELECT MAX([SR].[GroupRowNumber]) FROM [SearchResult] [SR] WHERE [SR].[GroupNumber] = [E].[GroupNumber]) BETWEEN {searchParameters.GroupCountFilter.From} AND {searchParameters.GroupCountFilter.To})";
				filterCountGroupSql = "WHERE " + filterCountGroupSql;
			}
			
			var finalGroupBy = helper.StandardGroupedSelect(groupByString, selectjoin, whereSql, null, "[SR].*", unionedSqlData);

			// DatabasesWithResults counts distinct events per database and group, and the first
			// SELECT aggregates those per database. The second aggregates all rows with no GROUP
			// BY, so it always yields exactly one row, and ISNULL turns the empty case into zeros.
			// Item totals add per-group counts, so an event is counted once for each group it
			// falls in.
			finalGroupBy += @"
,[DatabasesWithResults] AS (
    SELECT
        COUNT_BIG(DISTINCT [EventId]) AS [TotalNumberOfItemsAvailable],
        [GroupNumber],
        [LogDatabaseId]
    FROM [SearchResult] E
    " + filterCountGroupSql + @"
    GROUP BY [LogDatabaseId], [GroupNumber]
)

-- Amount grouped by DB
SELECT
	COUNT_BIG(1) AS [TotalNumberOfGroupsAvailable],
    -- distinct by EventId (worse performance)
    -- (SELECT COUNT_BIG(DISTINCT E.[EventId]) FROM [SearchResult] E WHERE (E.LogDatabaseId=B.LogDatabaseId)) AS [TotalNumberOfItemsAvailable],
    SUM([TotalNumberOfItemsAvailable]) [TotalNumberOfItemsAvailable],
    MAX([TotalNumberOfItemsAvailable]) [MaxNumberOfItemsPerGroup],
    MIN([TotalNumberOfItemsAvailable]) [MinNumberOfItemsPerGroup],
	[LogDatabaseId]
FROM [DatabasesWithResults]
WHERE [TotalNumberOfItemsAvailable]>0
GROUP BY [LogDatabaseId]

UNION

-- Total amounts
SELECT
	COUNT_BIG(DISTINCT [GroupNumber]) AS [TotalNumberOfGroupsAvailable],
    -- distinct by EventId (worse performance)
    -- (SELECT COUNT_BIG(DISTINCT [EventId]) FROM [SearchResult] " + filterCountGroupSql + @") AS [TotalNumberOfItemsAvailable],
    ISNULL(SUM([TotalNumberOfItemsAvailable]),0) [TotalNumberOfItemsAvailable],
    ISNULL(MAX([TotalNumberOfItemsAvailable]),0) [MaxNumberOfItemsPerGroup],
    ISNULL(MIN([TotalNumberOfItemsAvailable]),0) [MinNumberOfItemsPerGroup],
	-1 AS [LogDatabaseId]
FROM [DatabasesWithResults]
WHERE [TotalNumberOfItemsAvailable]>0";

			try
			{
				AddParameters(p, parameters);
				// The total row is found by its -1 marker, and the remaining rows are the
				// per-database figures. Single throws unless exactly one -1 row comes back.
				var r = RawQuery_CountGroup(finalGroupBy, p).ToList();
				result.SearchCountInLogDatabases = r.Where(db => db.LogDatabaseId != -1).ToList();
				var total = r.Single(db => db.LogDatabaseId == -1);
				result.TotalNumberOfItemsAvailable = total.TotalNumberOfItemsAvailable;
				result.TotalNumberOfGroupsAvailable = total.TotalNumberOfGroupsAvailable;
				result.MaxNumberOfItemsPerGroup = total.MaxNumberOfItemsPerGroup;
				result.MinNumberOfItemsPerGroup = total.MinNumberOfItemsPerGroup;
			}
			catch (Exception ex)
			{
				// Unlike the ungrouped methods, the whole statement is logged here.
				var error = string.Format(@"SQL Query failed: '
DECLARE @logDateTimeFrom DATETIMEOFFSET(7) = '{0}'
,@logDateTimeTo DATETIMEOFFSET(7) = '{1}'
{2}
'", searchParameters.From, searchParameters.To, finalGroupBy);
				log.Error(error, ex);
				throw;
			}

			return result;
		}

		/// <summary>
		/// Returns one page of group headers without the events themselves. Each header holds group
		/// values, event count, first and last time and the highest status type. The SQL numbers
		/// header rows by first or last log time, keeps the page range and orders by row number.
		/// RawQuery_LazyGroupBy then folds adjacent rows that share a GroupNumber.
		/// </summary>
		public List<FlowSearchResultLazyGroupBy> FlowSearch_LazyGroupBy(SearchParameters searchParameters)
		{
			var helper = new FlowSearchHelper(connectionString, currentUser);

			var p = DefaultLogDateTimeParameters(searchParameters);

			var parameters = new List<string>();

			// Same one-based range as FlowSearch: 20 items on page 2 give rows 21 to 40.
			var from = (searchParameters.NumberOfItems * (searchParameters.Page - 1)) + 1;
			var to = from - 1 + searchParameters.NumberOfItems;

			var logDatabaseCount = 0;
			var unionedSqlData = string.Empty;
			foreach (var logDatabase in searchParameters.LogDatabases)
			{
				var sql = GetFlowSearchWhereFilter(searchParameters, helper, logDatabase, parameters, false, out _);

				if (logDatabaseCount == 0)
				{
					unionedSqlData = string.Format("({0})\r\n", sql);
				}
				else
				{
					unionedSqlData = string.Format("{0}UNION\r\n({1})", unionedSqlData, sql);
				}
				logDatabaseCount++;
			}

			// Also returns the group-value select text, which fills the final SELECT.
			var groupByString = helper.GetGroupBy(searchParameters, true, out string selectString, out _, true, false);
			var selectjoin = helper.GetPostGroupValues(searchParameters, true, true);
			var whereSql = GetPostGroupFilters(searchParameters, helper, null, parameters);

			var filterCountGroupSql = string.Empty;
			if (searchParameters.GroupCountFilter.From != 0 || searchParameters.GroupCountFilter.To != 0)
			{
				// Here the range applies directly to the NumberOfEvents column of SearchResult.
				filterCountGroupSql = $"WHERE NumberOfEvents BETWEEN {searchParameters.GroupCountFilter.From} AND {searchParameters.GroupCountFilter.To}";
			}

			// The later CTEs count EventId, take MIN and MAX of LogDateTime, and join status codes
			// on AgentSourceId and LogStatusId. Each of those columns is carried through the inner
			// select unless the group-by text already names it. The check is a plain substring
			// search.
			var includeColumns = string.Empty;
			if (!groupByString.Contains("[EventId]"))
			{
				includeColumns += ",[EventId]";
			}
			if (!groupByString.Contains("[LogDateTime]"))
			{
				includeColumns += ",[LogDateTime]";
			}
			if (!groupByString.Contains("[AgentSourceId]"))
			{
				includeColumns += ",[AgentSourceId]";
			}
			if (!groupByString.Contains("[LogStatusId]"))
			{
				includeColumns += ",[LogStatusId]";
			}

			// Group rows are numbered by their earliest first time, or by their latest last time
			// when GroupHeaderLastEvent is set, newest first.
			var maxMinFirstLogDateTime = "MIN([FirstLogDateTime])";
			if (searchParameters.GroupHeaderLastEvent)
			{
				maxMinFirstLogDateTime = "MAX([LastLogDateTime])";
			}

			var orderBySql = GetSortOrderString(searchParameters);

			// The helper supplies the group numbering text, the CTE and its WHERE, and the extra
			// inner and result columns placed into the template below.
			helper.StandardGroupedPostGroupFilter(whereSql,
				groupByString,
				orderBySql, out var groupNumberSQLString, out var CTESQL, out var whereCTESQL, out var selectInnerSql, out var selectSearchResultsSql, out _);

			// Arguments fill {0} to {17} by position, and groupByString fills {0}, {7}, {10}, {11}
			// and {14}, so editing the template means checking this list. The CASE maps a status
			// with no LogStatusCodes entry by its sign, leaving 0 as NULL. MAX keeps the highest
			// type within a group.
			var query = string.Format(@";WITH [SearchResult_Inner] AS (
	SELECT 
        {0}
        {1}
        {2}
        {3}
    FROM ({4}) AS [SRLogs]
)
{5}
,[LSCodes] AS (
	SELECT
		LSC.[LogStatus]
		,LSC.[LogStatusCodeType]
		,LS.[LogAgentValueId]
	FROM [LogStatusCodes] LSC WITH (NOLOCK)
	JOIN [LogAgentSources] LS WITH (NOLOCK) ON (LS.[LogAgentSourceId]=LSC.[LogAgentSourceId])
)
,[SearchResult] AS (
    SELECT
		MIN([LogDateTime]) AS [FirstLogDateTime]
		,MAX([LogDateTime]) AS [LastLogDateTime]
		{6}
		,COUNT_BIG(DISTINCT [EventId]) AS [NumberOfEvents]
        ,{7} 
        ,MAX(CASE 
            WHEN (LSC.[LogStatusCodeType] IS NULL AND SR.[LogStatusId]<0) THEN 4 -- 4 = error
            WHEN (LSC.[LogStatusCodeType] IS NULL AND SR.[LogStatusId]>0) THEN 1 -- 1 = info
            ELSE LSC.[LogStatusCodeType] END) AS LogStatusCodeType
    {8}
    LEFT JOIN [LSCodes] LSC ON (LSC.[LogAgentValueId]=SR.[AgentSourceId] AND LSC.[LogStatus]=SR.[LogStatusId])
    {9}
    GROUP BY [SR].[GroupNumber_Inner], {10}
)
,[SearchResultsRow] AS (
    SELECT
        [GroupNumber]
        ,{11}
        ,SUM([NumberOfEvents]) AS [NumberOfEvents]
        ,MIN([FirstLogDateTime]) AS [FirstLogDateTime]
        ,MAX([LastLogDateTime]) AS [LastLogDateTime]
        ,ROW_NUMBER() OVER (ORDER BY {12} DESC) AS [RowNumber]
        ,[LogStatusCodeType]
    FROM [SearchResult]
    {13}
    GROUP BY [GroupNumber], {14}, [LogStatusCodeType]
)
SELECT
    [GroupNumber]
    ,{15}
    ,[NumberOfEvents]
    ,[FirstLogDateTime]
    ,[LastLogDateTime]
    ,[LogStatusCodeType]
FROM [SearchResultsRow]
WHERE [RowNumber] BETWEEN {16} AND {17}
ORDER BY [RowNumber]", groupByString, selectjoin, includeColumns, selectInnerSql, unionedSqlData, groupNumberSQLString, selectSearchResultsSql, groupByString, CTESQL, whereCTESQL, groupByString, groupByString, maxMinFirstLogDateTime, filterCountGroupSql, groupByString, selectString, from, to);

			try
			{
				AddParameters(p, parameters);
				// Runs with a 300 second timeout.
				var result = RawQuery_LazyGroupBy(query, p);
				return result;
			}
			catch (Exception ex)
			{
				var error = string.Format(@"SQL Query failed: '
DECLARE @logDateTimeFrom DATETIMEOFFSET(7) = '{0}'
,@logDateTimeTo DATETIMEOFFSET(7) = '{1}'
{2}
'", searchParameters.From, searchParameters.To, query);
				log.Error(error, ex);
				throw;
			}
		}

		/// <summary>
		/// Returns one page of groups with all their events, search field values, value counts and
		/// comments. Groups are paged with OFFSET/FETCH in the GroupHeaders CTE. Each selected
		/// group's rows are then joined to search values, counts and comments, and RawQuery_GroupBy
		/// folds the flat rows back into groups and events.
		/// </summary>
		public List<FlowSearchResultGroupBy> FlowSearch_GroupBy(SearchParameters searchParameters)
		{
			var helper = new FlowSearchHelper(connectionString, currentUser);

			var p = DefaultLogDateTimeParameters(searchParameters);

			var parameters = new List<string>();
			var wherePart = false;

			// A zero-based OFFSET, unlike the one-based ranges elsewhere: 25 items on page 3 skip
			// 50 groups.
			var from = searchParameters.NumberOfItems * (searchParameters.Page - 1);

			var numberOfSearchFieldValues = DefaultIfNull(searchParameters.NumberOfSearchFieldValues, 10);
			var numberOfEventComments = DefaultIfNull(searchParameters.NumberOfEventComments, 10);

			var logDatabaseCount = 0;
			var unionedSqlData = string.Empty;
			foreach (var logDatabase in searchParameters.LogDatabases)
			{
				var sql = GetFlowSearchWhereFilter(searchParameters, helper, logDatabase, parameters, false, out wherePart);

				if (logDatabaseCount == 0)
				{
					unionedSqlData = string.Format("({0})\r\n", sql);
				}
				else
				{
					unionedSqlData = string.Format("{0}UNION\r\n({1})", unionedSqlData, sql);
				}
				logDatabaseCount++;
			}

			// These build the SearchValues and EventComments CTEs over the UniqueEventIds CTE
			// defined in the query below. It is named here by string, so that CTE name must stay
			// as written.
			var searchValues = helper.GetWithSearchValuesToDisplay(searchParameters.LogDatabases, searchParameters.SearchFieldsToDisplay, "[UniqueEventIds]", true);
			var eventComments = helper.GetWithCommentsToDisplay(searchParameters.LogDatabases, searchParameters.EventCommentsToDisplay, "[UniqueEventIds]", true);

			// selectString holds the group value columns placed right after GroupNumber in the
			// final SELECT.
			var groupByString = helper.GetGroupBy(searchParameters, true, out string selectString, out _, false, true);
			var selectjoin = helper.GetPostGroupValues(searchParameters, false, true);
			var whereSql = GetPostGroupFilters(searchParameters, helper, null, parameters);

			// selectOuterSql adds further columns after [SR].* in the final SELECT.
			helper.GetAllFieldsInResult(wherePart, out string selectSql, out string selectOuterSql, searchParameters);

			// Groups are ordered by their earliest event time, or by their latest when
			// GroupHeaderLastEvent is set, newest first, with MAX(SequenceNo) breaking ties.
			var orderByValue = "MIN(";
			if (searchParameters.GroupHeaderLastEvent)
			{
				orderByValue = "MAX(";
			}

			var orderBySql = GetSortOrderString(searchParameters);

			var query = helper.StandardGroupedSelect(groupByString, selectjoin, whereSql, orderBySql, selectSql, unionedSqlData);

			// The final ORDER BY keeps all rows of a group together, and within a group all rows
			// of an event together, which the folding in RawQuery_GroupBy relies on. Joining
			// values, counts and comments multiplies rows per event, and the mapper removes the
			// repeats.
			query += $@"
,[GroupHeaders] AS (
	SELECT
		SR.[GroupNumber]
	FROM [SearchResult] SR
	GROUP BY SR.[GroupNumber]
	ORDER BY {orderByValue}SR.[LogDateTime]) DESC, MAX(SR.[SequenceNo]) ASC
	OFFSET {from} ROWS FETCH NEXT {searchParameters.NumberOfItems} ROWS ONLY
)

,[UniqueEventIds] AS (SELECT DISTINCT [EventId], [LogDatabaseId] FROM [SearchResult])
{searchValues}
{eventComments}
SELECT
    [SR].[GroupNumber]
    ,{selectString}
    ,[SR].*
    {selectOuterSql}
FROM [GroupHeaders] GH
JOIN [SearchResult] AS [SR] ON (SR.[GroupNumber]=GH.[GroupNumber])

LEFT JOIN [SearchValues] SFV ON 
    [SFV].[EventId] = [SR].[EventId] 
    AND [SFV].[SearchValueNumber] BETWEEN 1 AND {numberOfSearchFieldValues}

LEFT JOIN (
    SELECT 
        SFV.[EventId], 
        SFV.[SearchFieldId], 
        COUNT(1) AS [TotalNumberOfValues] 
    FROM [SearchValues] AS [SFV] WITH (NOLOCK) 
    GROUP BY [SFV].EventId, SFV.SearchFieldId
) [SFVC] ON [SFVC].[EventId] = [SR].[EventId] AND [SFVC].SearchFieldId = [SFV].SearchFieldId

LEFT JOIN [EventComments] EC ON 
    [EC].[EventId] = [SR].[EventId] 
    AND [EC].[EventCommentNumber] BETWEEN 1 AND {numberOfEventComments}

ORDER BY [SR].[GroupNumber], [SR].[GroupRowNumber], SR.[LogDateTime], [SR].[SequenceNo], [SFVC].[SearchFieldId], [SFV].[Value]";

			try
			{
				AddParameters(p, parameters);
				var result = RawQuery_GroupBy(query, p);

				// Rows arrive ordered by GroupNumber, not by time. The page is therefore re-sorted
				// in memory with the rule GroupHeaders used: latest or earliest event time, newest
				// first.
				if (searchParameters.GroupHeaderLastEvent)
				{
					result = result.OrderByDescending(g => g.Events.Max(e => e.LogDateTime)).ToList();
				}
				else
				{
					result = result.OrderByDescending(g => g.Events.Min(e => e.LogDateTime)).ToList();
				}

				return result;
			}
			catch (Exception ex)
			{
				var error = string.Format(@"SQL Query failed: '
DECLARE @logDateTimeFrom DATETIMEOFFSET(7) = '{0}'
,@logDateTimeTo DATETIMEOFFSET(7) = '{1}'
{2}
'", searchParameters.From, searchParameters.To, query);
				log.Error(error, ex);
				throw;
			}
		}

		/// <summary>
		/// Creates the two date parameters used by every flow search. A To value with no sub-second
		/// part is treated as the whole second: 12:00:00 becomes 12:00:00.9999999 before binding,
		/// so BETWEEN includes events in that last second. The change is written back into
		/// searchParameters, and a second call sees a non-zero millisecond and leaves it alone.
		/// </summary>
		private static DynamicParameters DefaultLogDateTimeParameters(SearchParameters searchParameters)
		{
			var p = new DynamicParameters();
			p.Add("@logDateTimeFrom", searchParameters.From, DbType.DateTimeOffset);
			if (searchParameters.To.Millisecond == 0 && searchParameters.To.Microseconds() == 0 && searchParameters.To.Nanoseconds() == 0)
			{
				searchParameters.To = searchParameters.To.AddTicks(9999999);
			}
			p.Add("@logDateTimeTo", searchParameters.To, DbType.DateTimeOffset);
			return p;
		}

		/// <summary>
		/// Returns val only when it is set and positive: null, 0 and -3 give def, while 5 gives 5.
		/// </summary>
		private static int DefaultIfNull(int? val, int def)
		{
			if (val.HasValue && val.Value > 0)
			{
				return val.Value;
			}
			return def;
		}

		public IEnumerable<SearchResult> GetAllTrackedMessageView(SearchData searchData, LogDatabase logDatabase, Guid correlationId)
		{
			var p = new DynamicParameters();
			p.Add("@logServerName", logDatabase.Server);
			p.Add("@logDBName", logDatabase.Database);

			p.Add("@fromDateTime", searchData.FromDate);
			p.Add("@toDateTime", searchData.ToDate);

			// The id filters are wrapped in one "AND (...)" fragment, which is empty when nothing
			// is selected.
			p.Add("@repositoryWherePart", GetRepositoryIdsForWhereClause(searchData));
			p.Add("@logAgentWherePart", GetLogAgentValueIdsForWhereClause(searchData.LogAgents));

			// Free-form filter text from SearchData followed by the grouping condition, separated
			// by a space.
			p.Add("@searchFieldsWherePart", searchData.FilterWherePart + " " + GetGroupByWherePart(searchData));
			p.Add("@eventWherePart", GetEventWherePart(searchData));
			p.Add("@joinPart", GetJoinPart(searchData) + " " + GetGroupByJoinPart(searchData, logDatabase.Server, logDatabase.Database));
			p.Add("@searchFieldsToDisplay", GetSearchFieldsToDisplay(searchData.SearchFieldsToDisplay));
			// See GetOrderByClause for how group and user ordering combine.
			p.Add("@orderBy", GetOrderByClause(searchData.OrderBy, searchData.GroupingByPart));

			p.Add("@numberOfItems", searchData.NumberOfItems);
			p.Add("@numberOfItemsOffset", searchData.NumberOfItemsOffset);
			p.Add("@page", searchData.Page);

			log.Debug($"{correlationId} " +
				$"Log_Events_SelectBySearch " +
				$"{"@logServerName='" + logDatabase.Server + "', @logDBName='" + logDatabase.Database + "'," +
				$"@fromDateTime='" + searchData.FromDate.ToString("u") + "', @toDateTime='" + searchData.ToDate.ToString("u") + "', "}" +
				$"{"@repositoryWherePart='" + GetRepositoryIdsForWhereClause(searchData) + "'," +
				$"@logAgentWherePart='" + GetLogAgentValueIdsForWhereClause(searchData.LogAgents) + "', "}" +
				$"{"@eventWherePart='" + GetEventWherePart(searchData) + "', @joinPart='" + GetJoinPart(searchData) + " " + GetGroupByJoinPart(searchData, logDatabase.Server, logDatabase.Database) + "', " +
				"@searchFieldsWherePart='" + searchData.FilterWherePart + " " + GetGroupByWherePart(searchData) + "', "}" +
				$"{"@searchFieldsToDisplay='" + GetSearchFieldsToDisplay(searchData.SearchFieldsToDisplay) + "', "}" +
				string.Format("@orderBy='{0}', @numberOfItems='{1}', @numberOfItemsOffset='{2}', @page='{3}', @print=1",
				GetOrderByClause(searchData.OrderBy, searchData.GroupingByPart), searchData.NumberOfItems, searchData.NumberOfItemsOffset, searchData.Page));

			return Query("Log_Events_SelectBySearch", p);
		}

		/// <summary>
		/// A comma list of search field ids. Every field must carry an id since .Value is read, and
		/// an empty list gives an empty string.
		/// </summary>
		private string GetSearchFieldsToDisplay(IList<SearchField> searchFields)
		{
			return string.Join(",", searchFields.Select(sf => sf.SearchFieldId.Value.ToString()).ToArray());
		}

		/// <summary>
		/// Concatenates the event-level conditions. Each part is either empty or begins with AND,
		/// so any subset joins correctly.
		/// </summary>
		private string GetEventWherePart(SearchData searchData)
		{
			return GetDirectionIdsForWhereClause(searchData.Directions)
				+ GetLogStatusCodeForWhereClause(searchData.LogStatusCodeOperator, searchData.LogStatusCodeId)
				+ GetLogTextForWhereClause(searchData.LogText)
				+ GetSeqNoForWhereClause(searchData.SequenceNo)
				+ GetProcessingStateForWhereClause(searchData.ProcessingState);
		}

		/// <summary>
		/// Passes the same filter arguments as GetAllTrackedMessageView, without display, order and
		/// paging, to Log_Events_CountBySearch through the base Count method.
		/// </summary>
		public long CountAllTrackedMessageView(SearchData searchData, LogDatabase logDatabase, Guid correlationId)
		{
			var p = new DynamicParameters();
			p.Add("@logServerName", logDatabase.Server);
			p.Add("@logDBName", logDatabase.Database);

			p.Add("@fromDateTime", searchData.FromDate);
			p.Add("@toDateTime", searchData.ToDate);

			p.Add("@repositoryWherePart", GetRepositoryIdsForWhereClause(searchData));
			p.Add("@logAgentWherePart", GetLogAgentValueIdsForWhereClause(searchData.LogAgents));

			p.Add("@searchFieldsWherePart", searchData.FilterWherePart + " " + GetGroupByWherePart(searchData));
			p.Add("@eventWherePart", GetEventWherePart(searchData));
			p.Add("@joinPart", GetJoinPart(searchData) + " " + GetGroupByJoinPart(searchData, logDatabase.Server, logDatabase.Database));

			log.Debug($"{correlationId} " +
				$"Log_Events_CountBySearch " +
				$"{"@logServerName='" + logDatabase.Server + "', @logDBName='" + logDatabase.Database + "'," +
				$"@fromDateTime='" + searchData.FromDate.ToString("u") + "', @toDateTime='" + searchData.ToDate.ToString("u") + "', "}" +
				$"{"@repositoryWherePart='" + GetRepositoryIdsForWhereClause(searchData) + "', @logAgentWherePart='" + GetLogAgentValueIdsForWhereClause(searchData.LogAgents) + "', "}" +
				$"{"@eventWherePart='" + GetEventWherePart(searchData) + "', " +
				" @joinPart='" + GetJoinPart(searchData) + " " + GetGroupByJoinPart(searchData, logDatabase.Server, logDatabase.Database) + "', " +
				"@searchFieldsWherePart='" + searchData.FilterWherePart + " " + GetGroupByWherePart(searchData) + "', @print=1"}");

			return Count(p, "Log_Events_CountBySearch");
		}

		/// <summary>
		/// Loads one event with its search fields and values from the given log database, or
		/// returns null when the procedure returns nothing. A found event is stamped with the
		/// database id, which must then have a value.
		/// </summary>
		public FlowEventDetailsEvent FlowEvent(Guid eventId, LogDatabase logDatabase, int numberOfSearchFieldValues)
		{
			var p = new DynamicParameters();
			p.Add("@eventID", eventId);
			p.Add("@logServerName", logDatabase.Server);
			p.Add("@logDatabaseName", logDatabase.Database);
			p.Add("@numberOfSearchFieldValues", numberOfSearchFieldValues);

			var result = QueryFlowEvent("Log_Events_SelectByEventId", p).FirstOrDefault();

			if (result != null)
			{
				result.LogDatabaseId = logDatabase.LogDatabaseId.Value;
			}

			return result;
		}

		/// <summary>
		/// Returns one page of values for one event and search field, optionally filtered.
		/// </summary>
		public List<FlowEventDetailsSearchFieldValue> FlowSearchFieldValues(VALRITO.Libraries.Model.Api.v4.FlowEventDetails.FlowEventDetailsSearchFieldValueQueryParameters queryParameters)
		{
			var p = FlowSearchFieldValues_CreateDefaultSelectParameters(queryParameters);

			p.Add("@numberOfItems", queryParameters.NumberOfItems);
			p.Add("@page", queryParameters.Page);

			using var conn = GetSqlConnection();
			return conn.Query<FlowEventDetailsSearchFieldValue>("Log_SearchFieldValues_SelectByEventId", p, null, true, null, CommandType.StoredProcedure).ToList();
		}

		/// <summary>
		/// Returns how many values match the same event, field and filter; First expects the
		/// procedure to return at least one row.
		/// </summary>
		public int FlowSearchFieldValuesCount(VALRITO.Libraries.Model.Api.v4.FlowEventDetails.FlowEventDetailsSearchFieldValueQueryParameters queryParameters)
		{
			var p = FlowSearchFieldValues_CreateDefaultSelectParameters(queryParameters);

			using var conn = GetSqlConnection();
			return conn.Query<int>("Log_SearchFieldValues_CountByEventId", p, null, true, null, CommandType.StoredProcedure).First();
		}

		private DynamicParameters FlowSearchFieldValues_CreateDefaultSelectParameters(FlowEventDetailsSearchFieldValueQueryParameters queryParameters)
		{
			var p = new DynamicParameters();
			p.Add("@eventId", queryParameters.EventId);
			p.Add("@searchFieldId", queryParameters.SearchFieldId);
			p.Add("@logServerName", queryParameters.LogDatabase.Server);
			p.Add("@logDatabaseName", queryParameters.LogDatabase.Database);
			// A null filter is sent as an empty string.
			p.Add("@filter", queryParameters.Filter ?? string.Empty);

			return p;
		}

		/// <summary>
		/// Collects the non-empty IN conditions and wraps them as "AND (a AND b)". With
		/// integrations 4 and 9 and endpoint 2, the result is "AND ( I.[IntegrationId] IN (4, 9)
		/// AND  E.[EndPointId] IN (2))". The aliases I, S, TC, SY and E are written into the text,
		/// so the statement receiving it has to define them.
		/// </summary>
		private string GetRepositoryIdsForWhereClause(SearchData searchData)
		{
			var result = new List<string>
			{
				GetIntegrationIdsForWhereClause(searchData.Integrations),
				GetServiceIdsForWhereClause(searchData.Services),
				GetTransportContractIdsForWhereClause(searchData.TransportContracts),
				GetSystemIdsForWhereClause(searchData.Systems),
				GetMessageTypeIdsForWhereClause(searchData.MessageTypes),
				GetEndPointIdsForWhereClause(searchData.EndPoints),
			}
			.Where(r => !string.IsNullOrEmpty(r))
			.ToList();

			if (result.Count > 0)
			{
				return "AND (" + string.Join(" AND ", result) + ")";
			}

			return string.Empty;
		}

		/// <summary>
		/// Skips integrations without an id, and a null list or one with no ids gives an empty
		/// string, which the caller drops. The five methods below follow the same rule with their
		/// own alias and column.
		/// </summary>
		private string GetIntegrationIdsForWhereClause(List<Integration> selectedIntegrations)
		{
			if (selectedIntegrations == null) { return string.Empty; }
			var selectedIntegrationIds = string.Join(", ", selectedIntegrations.Where(s => s.IntegrationId.HasValue).Select(s => s.IntegrationId.ToString()));
			return selectedIntegrationIds.Length == 0 ? string.Empty : " I.[IntegrationId] IN (" + selectedIntegrationIds + ")";
		}

		private string GetSystemIdsForWhereClause(List<VALRITO.Libraries.Model.Config.System> selectedSystems)
		{
			if (selectedSystems == null) { return string.Empty; }
			var selectedSystemIds = string.Join(", ", selectedSystems.Where(s => s.SystemId.HasValue).Select(s => s.SystemId.ToString()));
			return selectedSystemIds.Length == 0 ? string.Empty : " SY.[SystemId] IN (" + selectedSystemIds + ")";
		}

		private string GetTransportContractIdsForWhereClause(List<TransportContract> selectedTransportContract)
		{
			if (selectedTransportContract == null) { return string.Empty; }
			var selectedTransports = string.Join(", ", selectedTransportContract.Where(s => s.TransportContractId.HasValue).Select(s => s.TransportContractId.ToString()));
			return selectedTransports.Length == 0 ? string.Empty : " TC.[TransportContractId] IN (" + selectedTransports + ")";
		}

		private string GetServiceIdsForWhereClause(List<Service> selectedServices)
		{
			if (selectedServices == null) { return string.Empty; }
			var selectedServiceIds = string.Join(", ", selectedServices.Where(s => s.ServiceId.HasValue).Select(s => s.ServiceId.ToString()));
			return selectedServiceIds.Length == 0 ? string.Empty : " S.[ServiceId] IN (" + selectedServiceIds + ")";
		}

		private string GetMessageTypeIdsForWhereClause(List<MessageType> selectedMessageTypes)
		{
			if (selectedMessageTypes == null) { return string.Empty; }
			var selectedMessageTypeIds = string.Join(", ", selectedMessageTypes.Where(s => s.MessageTypeId.HasValue).Select(s => s.MessageTypeId.ToString()));
			return selectedMessageTypeIds.Length == 0 ? string.Empty : " E.[MessageTypeId] IN (" + selectedMessageTypeIds + ")";
		}

		private string GetEndPointIdsForWhereClause(List<EndPoint> selectedEndPoints)
		{
			if (selectedEndPoints == null) { return string.Empty; }
			var selectedEndPointIds = string.Join(", ", selectedEndPoints.Where(s => s.EndPointId.HasValue).Select(s => s.EndPointId.ToString()));
			return selectedEndPointIds.Length == 0 ? string.Empty : " E.[EndPointId] IN (" + selectedEndPointIds + ")";
		}


		/// <summary>
		/// With exactly one direction selected, adds a join that keeps one event per
		/// LocalInterchangeId and EndPointId within the date range. It keeps the earliest for
		/// InReceive and OutReceive and the latest for InSend and OutSend. In directions filter
		/// EndPointDirection 0 and Out directions 1. Dates are written in round-trip "o" format
		/// with the invariant culture, and FilterJoinPart is always appended.
		/// </summary>
		private string GetJoinPart(SearchData searchData)
		{
			var part = string.Empty;
			if (searchData.Directions.Count == 1)
			{
				if (searchData.Directions.First() == Direction.InReceive)
				{
					part = string.Format(" JOIN" +
						"(SELECT [EventId],ROW_NUMBER()" +
						"OVER(PARTITION BY [L],[EndPointId] ORDER BY [LogDateTime] ASC,[SequenceNo] ASC)RN " +
						"FROM(SELECT [EventId],[EndPointId],[LogDateTime],[LocalInterchangeId]AS[L],[SequenceNo]" +
						"FROM @optimizedServerDatabaseName.[dbo].[Events]WITH(NOLOCK) WHERE[EndPointDirection]={0} " +
						"AND [LogDateTime] BETWEEN '{1}' AND '{2}') AS E2) " +
						"AS E3 ON E3.RN=1 AND E3.EventId=E.EventId ", 0, searchData.FromDate.ToString("o", CultureInfo.InvariantCulture), searchData.ToDate.ToString("o", CultureInfo.InvariantCulture));
				}
				else if (searchData.Directions.First() == Direction.InSend)
				{
					part = string.Format(" JOIN" +
						"(SELECT [EventId],ROW_NUMBER()" +
						"OVER(PARTITION BY [L],[EndPointId] ORDER BY [LogDateTime] DESC,[SequenceNo] DESC)RN " +
						"FROM(SELECT [EventId],[EndPointId],[LogDateTime],[LocalInterchangeId]AS[L],[SequenceNo]" +
						"FROM @optimizedServerDatabaseName.[dbo].[Events]WITH(NOLOCK) WHERE[EndPointDirection]={0} " +
						"AND [LogDateTime] BETWEEN '{1}' AND '{2}') AS E2) " +
						"AS E3 ON E3.RN=1 AND E3.EventId=E.EventId ", 0, searchData.FromDate.ToString("o", CultureInfo.InvariantCulture), searchData.ToDate.ToString("o", CultureInfo.InvariantCulture));
				}
				else if (searchData.Directions.First() == Direction.OutReceive)
				{
					part = string.Format(" JOIN" +
						"(SELECT [EventId],ROW_NUMBER()" +
						"OVER(PARTITION BY [L],[EndPointId] ORDER BY [LogDateTime] ASC,[SequenceNo] ASC)RN " +
						"FROM(SELECT [EventId],[EndPointId],[LogDateTime],[LocalInterchangeId]AS[L],[SequenceNo]" +
						"FROM @optimizedServerDatabaseName.[dbo].[Events]WITH(NOLOCK) WHERE[EndPointDirection]={0} " +
						"AND [LogDateTime] BETWEEN '{1}' AND '{2}') AS E2) " +
						"AS E3 ON E3.RN=1 AND E3.EventId=E.EventId ", 1, searchData.FromDate.ToString("o", CultureInfo.InvariantCulture), searchData.ToDate.ToString("o", CultureInfo.InvariantCulture));
				}
				else if (searchData.Directions.First() == Direction.OutSend)
				{
					part = string.Format(" JOIN" +
						"(SELECT [EventId],ROW_NUMBER()" +
						"OVER(PARTITION BY [L],[EndPointId] ORDER BY [LogDateTime] DESC,[SequenceNo] DESC)RN " +
						"FROM(SELECT [EventId],[EndPointId],[LogDateTime],[LocalInterchangeId]AS[L],[SequenceNo]" +
						"FROM @optimizedServerDatabaseName.[dbo].[Events]WITH(NOLOCK) WHERE[EndPointDirection]={0} " +
						"AND [LogDateTime] BETWEEN '{1}' AND '{2}') AS E2) " +
						"AS E3 ON E3.RN=1 AND E3.EventId=E.EventId ", 1, searchData.FromDate.ToString("o", CultureInfo.InvariantCulture), searchData.ToDate.ToString("o", CultureInfo.InvariantCulture));
				}
			}
			return part + searchData.FilterJoinPart;
		}

		private string GetGroupByJoinPart(SearchData searchData, string serverName, string databaseName)
		{
			return searchData.GroupingJoinPart(serverName, databaseName);
		}

		private string GetGroupByWherePart(SearchData searchData)
		{
			return searchData.GroupingWherePart();
		}

		/// <summary>
		/// Group ordering goes first when present. With both set the result is "G,U", and with only
		/// user order it is "U". With only group order, the default time order follows it, and with
		/// neither the result is "E.[LogDateTime] DESC,E.[SequenceNo] DESC".
		/// </summary>
		private string GetOrderByClause(string orderBy, string groupOrderBy)
		{
			if (!string.IsNullOrWhiteSpace(orderBy) && !string.IsNullOrWhiteSpace(groupOrderBy))
			{
				return groupOrderBy + "," + orderBy;
			}
			if (!string.IsNullOrWhiteSpace(orderBy))
			{
				return orderBy;
			}
			if (!string.IsNullOrWhiteSpace(groupOrderBy))
			{
				return groupOrderBy + ",E.[LogDateTime] DESC,E.[SequenceNo] DESC";
			}

			return "E.[LogDateTime] DESC,E.[SequenceNo] DESC";
		}

		/// <summary>
		/// Null adds nothing, and 42 adds " AND E.[SequenceNo]=42 ".
		/// </summary>
		private string GetSeqNoForWhereClause(int? seqNo)
		{
			if (!seqNo.HasValue)
			{
				return string.Empty;
			}
			return string.Format(" AND E.[SequenceNo]={0} ", seqNo.Value);
		}

		/// <summary>
		/// A null state adds nothing.
		/// </summary>
		private string GetProcessingStateForWhereClause(ProcessingState? processingState)
		{
			if (!processingState.HasValue)
			{
				return string.Empty;
			}
			return string.Format(" AND E.[ProcessingState]={0} ", processingState.Value);
		}

		/// <summary>
		/// Adds nothing when no code is set. Otherwise the trimmed operator must be in
		/// ComparisonOperators, or ArgumentException is thrown, including for a null operator. "
		/// &gt;= " with code 3 gives " AND E.[LogStatusId]&gt;=3".
		/// </summary>
		private string GetLogStatusCodeForWhereClause(string logStatusOperator, long? logStatusCode)
		{
			if (!logStatusCode.HasValue)
			{
				return string.Empty;
			}
			var comparisonOperator = logStatusOperator?.Trim();
			if (comparisonOperator == null || !ComparisonOperators.Contains(comparisonOperator))
			{
				throw new ArgumentException("Unsupported log status comparison operator.", nameof(logStatusOperator));
			}
			return string.Format(" AND E.[LogStatusId]{0}{1}", comparisonOperator, logStatusCode.Value);
		}

		/// <summary>
		/// Ordinal comparison, so only these exact spellings pass.
		/// </summary>
		private static readonly HashSet<string> ComparisonOperators = new HashSet<string>(StringComparer.Ordinal)
		{
			"=", "<>", "!=", "<", ">", "<=", ">=", "!<", "!>"
		};

		/// <summary>
		/// Matches the text anywhere in LogText. Single quotes are doubled so the value stays
		/// inside the SQL string literal: it's becomes '%it''s%'.
		/// </summary>
		private string GetLogTextForWhereClause(string logText)
		{
			if (string.IsNullOrEmpty(logText)) { return string.Empty; }
			return " AND E.[LogText] LIKE '%" + logText.Replace("'", "''") + "%' ";
		}

		private string GetDirectionIdsForWhereClause(List<Direction> selectedDirections)
		{
			if (selectedDirections == null) { return string.Empty; }
			//if only one direction is selected we no longer need the direction condition, since we will be selecting only events from endpoints related to that direction
			if (selectedDirections.Count == 1)
			{
				if (selectedDirections.First() == Direction.InReceive || selectedDirections.First() == Direction.InSend)
				{
					return string.Empty;
				}
				else if (selectedDirections.First() == Direction.OutReceive || selectedDirections.First() == Direction.OutSend)
				{
					return string.Empty;
				}
			}
			// More than one direction, or a single one outside the four handled above, becomes an
			// IN list of the enum's integer values. An empty list adds nothing.
			var directions = string.Empty;
			directions = string.Join(", ", selectedDirections.Select(s => ((int)s).ToString()));
			return directions.Length == 0 ? string.Empty : " AND E.[EndPointDirection] IN (" + directions + ")";
		}

		/// <summary>
		/// Comma-separated ids filtered on alias LA, and null or empty input adds nothing. Ids 2
		/// and 5 give " AND LA.[LogAgentValueId] IN (2, 5)".
		/// </summary>
		private string GetLogAgentValueIdsForWhereClause(List<LogAgent> selectedLogAgents)
		{
			if (selectedLogAgents == null || selectedLogAgents.Count == 0) { return string.Empty; }
			var selectedLogAgentValueIds = string.Empty;

			foreach (var logAgent in selectedLogAgents)
			{
				if (selectedLogAgentValueIds.Length > 0 && !selectedLogAgentValueIds.EndsWith(","))
				{
					selectedLogAgentValueIds += ", ";
				}
				selectedLogAgentValueIds += logAgent.LogAgentValueId.ToString();
			}
			return selectedLogAgentValueIds.Length == 0 ? string.Empty : " AND LA.[LogAgentValueId] IN (" + selectedLogAgentValueIds + ")";
		}

		/// <summary>
		/// Folds the stored procedure's joined rows into one SearchResult per event, splitting each
		/// row at the splitOn columns into ten objects. A new SearchResult starts whenever EventId
		/// differs from the previous row, so rows of one event must be adjacent, and the single
		/// related objects come from that first row. Integrations, services, contracts, systems and
		/// values repeat across rows and are added once by id. Buffered reading runs all mapping
		/// inside the using, and entries is the result.
		/// </summary>
		private List<SearchResult> Query(string procedureName, DynamicParameters p)
		{
			SearchResult current = null;
			var entries = new List<SearchResult>();
			var searchFieldValueIds = new HashSet<Guid>();

			using (var conn = GetSqlConnection())
			{
				conn.Query<Model.Log.Event, MessageType, EndPoint, Integration, VALRITO.Libraries.Model.Config.System, Service, Contract, LogAgent, LogStatusCode, SearchFieldValue, SearchResult>(procedureName, (e, mt, ep, i, sy, s, c, la, lsc, sfv) =>
				{
					if (e != null)
					{
						if (current == null || current.Event == null || current.Event.EventId != e.EventId)
						{
							// Value ids are tracked per event, so the same value can still appear
							// under different events.
							searchFieldValueIds = new HashSet<Guid>();
							current = new SearchResult
							{
								Event = e,
								Integrations = new List<Integration>(),
								Services = new List<Service>(),
								Contracts = new List<Contract>(),
								Systems = new List<VALRITO.Libraries.Model.Config.System>()
							};

							if (e.MessageGuid.HasValue)
							{
								current.MessageDataPart = new MessageDataPart(e.MessageGuid.Value);
							}
							current.SearchFieldValues = new List<SearchFieldValue>();

							if (la != null)
							{
								current.LogAgent = la;
							}
							if (mt != null)
							{
								current.MessageType = mt;
							}
							if (ep != null)
							{
								current.EndPoint = ep;
							}
							if (lsc != null)
							{
								current.Event.LogStatusCode = lsc;
							}

							entries.Add(current);
						}
					}
					if (i != null && current.Integrations.Any(it => it.IntegrationId == i.IntegrationId) == false) { current.Integrations.Add(i); }
					if (s != null && current.Services.Any(s2 => s2.ServiceId == s.ServiceId) == false) { current.Services.Add(s); }
					if (c != null && current.Contracts.Any(c2 => c2.ContractId == c.ContractId) == false) { current.Contracts.Add(c); }
					if (sy != null && current.Systems.Any(s2 => s2.SystemId == sy.SystemId) == false) { current.Systems.Add(sy); }
					if (sfv != null && searchFieldValueIds.Add(sfv.SearchFieldValueId)) { current.SearchFieldValues.Add(sfv); }

					return current;
				}, p, null, true, "MessageTypeId,EndpointId,IntegrationId,SystemId,ServiceId,ContractId,LogAgentId,LogStatusCodeId,SearchFieldValueId", null, CommandType.StoredProcedure);
			}

			return entries;
		}

		/// <summary>
		/// Folds event detail rows the same way. A new event starts when EventId changes, and a new
		/// search field starts when SearchFieldId differs from the previous row. Each value is
		/// added once per field by SearchFieldValueId, so rows must arrive grouped by event and
		/// then by field.
		/// </summary>
		private List<FlowEventDetailsEvent> QueryFlowEvent(string procedureName, DynamicParameters p)
		{
			FlowEventDetailsEvent current = null;
			FlowEventDetailsSearchField currentSearchField = null;

			var entries = new List<FlowEventDetailsEvent>();
			var searchFieldValueIds = new HashSet<Guid>();

			using (var conn = GetSqlConnection())
			{
				conn.Query<FlowEventDetailsEvent, FlowEventDetailsSearchField, FlowEventDetailsSearchFieldValue, FlowEventDetailsEvent>(procedureName, (e, sf, sfv) =>
				{
					if (e != null)
					{
						if (current == null || current.EventId != e.EventId)
						{
							current = e;
							current.EventDetailsSearchFields = new List<FlowEventDetailsSearchField>();
							entries.Add(current);
							// Resetting the field makes the first field row of a new event start a
							// new field, even if its id equals the last field of the previous
							// event.
							currentSearchField = null;
						}
					}

					if (sf != null)
					{
						if (currentSearchField == null || sf.SearchFieldId != currentSearchField.SearchFieldId)
						{
							currentSearchField = sf;
							currentSearchField.SearchFieldValues = new List<FlowEventDetailsSearchFieldValue>();
							searchFieldValueIds = new HashSet<Guid>();
							current.EventDetailsSearchFields.Add(sf);
						}
					}

					if (currentSearchField != null && sfv != null && currentSearchField.SearchFieldId == sf.SearchFieldId && searchFieldValueIds.Add(sfv.SearchFieldValueId))
					{
						currentSearchField.SearchFieldValues.Add(sfv);
					}
					return current;
				}, p, null, true, "SearchFieldId,SearchFieldValueId", null, CommandType.StoredProcedure);
			}

			return entries;
		}

		/// <summary>
		/// Merges consecutive rows with the same GroupNumber into one header. The first row
		/// supplies the values and status type, and later rows add their event counts and widen the
		/// time span. Rows with 3 events from 10:00 to 10:05 and 2 events from 09:58 to 10:01 give
		/// 5 events from 09:58 to 10:05. buffered true reads all rows before the connection closes,
		/// which the loop after the using depends on.
		/// </summary>
		private List<FlowSearchResultLazyGroupBy> RawQuery_LazyGroupBy(string sql, DynamicParameters p)
		{
			IEnumerable<FlowSearchResultGroupByValues> query;
			using (var conn = GetSqlConnection())
			{
				query = conn.Query<FlowSearchResultGroupByValues>(sql, p, null, true, 300, CommandType.Text);
			}

			FlowSearchResultLazyGroupBy currentGroup = null;
			var result = new List<FlowSearchResultLazyGroupBy>();

			foreach (var row in query)
			{
				// new group
				if (currentGroup == null || currentGroup.GroupNumber != row.GroupNumber)
				{
					currentGroup = new FlowSearchResultLazyGroupBy()
					{
						Events = new List<FlowSearchResultGroupByEvent>(),
						GroupNumber = row.GroupNumber,
						Values = new List<string>(),
						NumberOfEvents = row.NumberOfEvents,
						FirstLogDateTime = row.FirstLogDateTime,
						LastLogDateTime = row.LastLogDateTime,
						LogStatusCodeType = row.LogStatusCodeType,
					};
					result.Add(currentGroup);

					// Values are taken in order and stop at the first null, so at most four are
					// kept, and a null Value1 hides Value2 and Value3.
					if (row.Value0 != null)
					{
						currentGroup.Values.Add(row.Value0);
						if (row.Value1 != null)
						{
							currentGroup.Values.Add(row.Value1);
							if (row.Value2 != null)
							{
								currentGroup.Values.Add(row.Value2);
								if (row.Value3 != null)
								{
									currentGroup.Values.Add(row.Value3);
								}
							}
						}
					}
				}
				else
				{
					currentGroup.NumberOfEvents += row.NumberOfEvents;

					if (currentGroup.FirstLogDateTime > row.FirstLogDateTime)
					{
						currentGroup.FirstLogDateTime = row.FirstLogDateTime;
					}

					if (currentGroup.LastLogDateTime < row.LastLogDateTime)
					{
						currentGroup.LastLogDateTime = row.LastLogDateTime;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Folds FlowSearch_GroupBy rows into groups, events and their children. Each row splits at
		/// EventId, SearchFieldId, SearchFieldValueId and CommentId into group values, event, value
		/// count, value and comment. The joins repeat each item across many rows, so sets of seen
		/// ids drop the repeats: events per group, and counts, values and comments per event.
		/// </summary>
		private List<FlowSearchResultGroupBy> RawQuery_GroupBy(string sql, DynamicParameters p)
		{
			FlowSearchResultGroupBy currentGroup = null;
			FlowSearchResultGroupByEvent current = null;
			var result = new List<FlowSearchResultGroupBy>();
			HashSet<Guid> groupEventIds = new HashSet<Guid>();
			HashSet<Guid> eventSearchFieldValueIds = new HashSet<Guid>();
			HashSet<int> eventSearchFieldCountIds = new HashSet<int>();
			HashSet<Guid> commentIds = new HashSet<Guid>();

			using (var conn = GetSqlConnection())
			{
				conn.Query<FlowSearchResultGroupByValues, FlowSearchResultGroupByEvent, FlowSearchResultSearchFieldValuesCount, SearchFieldValue, Comment, FlowSearchResultGroupBy>(sql, (g, e, sfvc, sfv, c) =>
				{
					// new group
					if (g != null)
					{
						if (currentGroup == null || currentGroup.GroupNumber != g.GroupNumber)
						{
							currentGroup = new FlowSearchResultGroupBy
							{
								Events = new List<FlowSearchResultGroupByEvent>(),
								GroupNumber = g.GroupNumber,
								Values = new List<string>()
							};
							if (g.Value0 != null)
							{
								currentGroup.Values.Add(g.Value0);
								if (g.Value1 != null)
								{
									currentGroup.Values.Add(g.Value1);
									if (g.Value2 != null)
									{
										currentGroup.Values.Add(g.Value2);
										if (g.Value3 != null)
										{
											currentGroup.Values.Add(g.Value3);
										}
									}
								}
							}

							result.Add(currentGroup);
							// Event ids are tracked per group, so an event that belongs to two
							// groups is listed in both.
							groupEventIds = new HashSet<Guid>();
						}
					}

					// if it's a new event, add
					if (e != null && groupEventIds.Add(e.EventId))
					{
						current = e;
						current.SearchFieldValues = new List<SearchFieldValue>();
						current.SearchFieldValuesCount = new List<FlowSearchResultSearchFieldValuesCount>();
						current.Comments = new List<Comment>();
						currentGroup.Events.Add(current);
						eventSearchFieldValueIds = new HashSet<Guid>();
						eventSearchFieldCountIds = new HashSet<int>();
						commentIds = new HashSet<Guid>();
					}

					// add searchfieldvalues
					if (sfv != null && eventSearchFieldValueIds.Add(sfv.SearchFieldValueId))
					{
						current.SearchFieldValues.Add(sfv);
					}

					// Counts are keyed by SearchFieldId, giving one count per field per event.
					if (sfvc != null && eventSearchFieldCountIds.Add(sfvc.SearchFieldId))
					{
						current.SearchFieldValuesCount.Add(sfvc);
					}

					// add comment
					if (c != null && commentIds.Add(c.CommentId))
					{
						current.Comments.Add(c);
					}
					return currentGroup;
				}, p, null, true, "EventId,SearchFieldId,SearchFieldValueId,CommentId", 300, CommandType.Text);
			}
			return result;
		}

		/// <summary>
		/// Reads per-database counts with a 300 second timeout.
		/// </summary>
		private List<FlowSearchCountLogDatabase> RawQuery_Count(string sql, DynamicParameters p)
		{
			using (var conn = GetSqlConnection())
			{
				return conn.Query<FlowSearchCountLogDatabase>(sql, p, null, true, 300, CommandType.Text).ToList();
			}
		}

		/// <summary>
		/// Reads the grouped count rows, including the -1 total row, with a 300 second timeout.
		/// </summary>
		private List<FlowSearchCountLogDatabaseGroupBy> RawQuery_CountGroup(string sql, DynamicParameters p)
		{
			using (var conn = GetSqlConnection())
			{
				return conn.Query<FlowSearchCountLogDatabaseGroupBy>(sql, p, null, true, 300, CommandType.Text).ToList();
			}
		}

		/// <summary>
		/// Adds the EventId column so rows of FlowSearch's second result set can be attached to
		/// their event.
		/// </summary>
		internal class SearchFieldValueInEvent : SearchFieldValue
		{
			public Guid EventId { get; set; }
		}

		/// <summary>
		/// Adds the EventId column so rows of FlowSearch's third result set, the value counts per
		/// field, can be attached to their event.
		/// </summary>
		internal class SearchFieldValueInEventCount : FlowSearchResultSearchFieldValuesCount
		{
			public Guid EventId { get; set; }
		}

		internal class CommentInEvent : EventComment
		{
			public Guid EventId { get; set; }
		}

		private enum CountType
		{
			None,
			NoneBasic,
			Basic,
			GroupBy,
			LazyGroupBy
		}
	}
}
