/*
 * Builds T-SQL text for log event searches. It turns search filters on search field values, event
 * details and event comments into WHERE conditions, builds group-by and select lists, and chains
 * post-group filters into CTEs. It also emits the per-database joins and the CTEs that fetch
 * search values and comments for the result. CreateSQLFromFilter first resolves a filter's column
 * expression and metadata object through the three config contexts, then CreateSQLWithVarname
 * picks a SQL shape from the operator template. Post-group filters are numbered in one
 * breadth-first order, by both RecursiveForEach and GetPostGroupFilters. That order lets the
 * PostGroupValue{i} and PostGroupRank{i} columns emitted by the select-list builders line up with
 * the conditions that read them.
 */
using VALRITO.Libraries.DAL.Extensions.IEnumerableExtensions;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log.Search;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VALRITO.Libraries.DAL.Log.Helpers
{
    /// <summary>
    /// Relies on BaseLogDatabaseHelper for Parameterize, MakeStringSafeForTSql,
    /// FormatLogDatabaseString, RecursiveContains and the shared _mathematicalOperators list, and
    /// overrides CreateSQLFromFilter to combine column resolution with condition building.
    /// </summary>
    internal class FlowSearchHelper : BaseLogDatabaseHelper
    {
        #region Constructor

        /// <summary>
        /// All three metadata contexts are built from the same connection string and user, so every
        /// id or name lookup made while building SQL reads the same configuration source.
        /// </summary>
        public FlowSearchHelper(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
            _searchFieldsContext = new Config.SearchFields(connectionString, currentUser);
            _eventDetailsContext = new Config.EventDetails(connectionString, currentUser);
            _eventCommentsContext = new Config.EventComments(connectionString, currentUser);
        }

        #endregion

        #region Shared

        /// <summary>
        /// Resolves a search field id to its SearchField, whose data type and own operator list
        /// decide how a search field condition is written.
        /// </summary>
        private readonly Config.SearchFields _searchFieldsContext;

        /// <summary>
        /// Resolves event detail ids (and the "MessageTypeName" entry by name) to EventDetail rows,
        /// whose Name becomes the [E] or [MTN] column used in SQL.
        /// </summary>
        private readonly Config.EventDetails _eventDetailsContext;

        /// <summary>
        /// Resolves event comment ids to EventComment rows, whose Name becomes the [EC] column used
        /// in SQL.
        /// </summary>
        private readonly Config.EventComments _eventCommentsContext;

        /// <summary>
        /// Writes one condition for a filter against the column expression varname; obj must be the
        /// metadata object for filter.FilterType (SearchField, EventDetail, otherwise
        /// EventComment), or the cast throws. The operator template is tested in a fixed order:
        /// BETWEEN, then a {FIELD} token, then a {0} token, then plain infix. Most fragments begin
        /// with a space so they can be appended directly after other SQL.
        /// </summary>
        private string CreateSQLWithVarname(string varname, Filter filter, LogDatabase logDatabase, List<string> parameters, object obj = null)
        {
            string subSql;
            // Search fields take their operator from the field's own MathematicalOperators list,
            // while the other two branches use the shared list; Single throws when the filter's
            // operator id is absent or appears twice.
            if (filter.FilterType == FilterType.SearchField)
            {
                SearchField searchField = (SearchField)obj;
                var filterValueType = searchField.GetKnownSearchFieldDataType();
                MathematicalOperator comparitor = searchField.MathematicalOperators.Single(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);

                var sb = string.Empty;

                // A BETWEEN filter's value carries both bounds separated by " - ", so "5 - 10"
                // splits into "5" and "10"; a value without that separator fails at the second
                // index, and only the first two parts are used.
                if (comparitor.Operator.IndexOf("BETWEEN") > -1)
                {
                    var betweenValues = filter.Value.Split(new string[] { " - " }, StringSplitOptions.None);

                    // The operator text is used as the start of the fragment, so a space is
                    // inserted when it lacks one to keep it apart from the preceding SQL.
                    if (!comparitor.Operator.StartsWith(" "))
                    {
                        sb += " ";
                    }

                    // The lower bound is also parsed as a DateTimeOffset, which throws when it is
                    // not a date, because the NULL substitute below is derived from it.
                    var date = DateTimeOffset.Parse(betweenValues[0]);

                    // Replacing "FIELD" with "2" turns a template like "{FIELD} BETWEEN {0} AND
                    // {1}" into "{2} BETWEEN {0} AND {1}", so the two bound placeholders fill {0}
                    // and {1}. The column fills {2}, wrapped in ISNULL with a value one day before
                    // the lower bound, so a row with no value falls outside the range.
                    sb += string.Format(
                        comparitor.Operator.Replace("FIELD", "2"),
                        Parameterize(betweenValues[0], parameters),
                        Parameterize(betweenValues[1], parameters),
                        "ISNULL(" + varname + ", '" + MakeStringSafeForTSql(date.AddDays(-1).ToString()) + "')"
                    );
                }
                else if (comparitor.Operator.IndexOf("{FIELD}") > -1)
                {
                    if (!comparitor.Operator.StartsWith(" "))
                    {
                        sb += " ";
                    }

                    if (comparitor.Operator.IndexOf("IS NULL") > -1 || comparitor.Operator.IndexOf("IS NOT NULL") > -1)
                    {
                        sb +=
                            string.Format(
                                comparitor.Operator.Replace("FIELD", "0"),
                                varname
                            );
                    }
                    else
                    {
                        sb +=
                            string.Format(
                                comparitor.Operator.Replace("FIELD", "1"),
                                Parameterize(filter, comparitor, parameters),
                                SfvValueNullReplace(varname, comparitor.Operator, searchField, filter.Value)
                            );
                    }
                }
                else if (comparitor.Operator.IndexOf("{0}") > -1)
                {
                    var escape = "";
                    string paramPlaceholder;
                    if (filterValueType == KnownSearchFieldDataTypes.Int ||
                            filterValueType == KnownSearchFieldDataTypes.BigInt ||
                            filterValueType == KnownSearchFieldDataTypes.Decimal ||
                            filterValueType == KnownSearchFieldDataTypes.Float)
                    {
                        paramPlaceholder = Parameterize(filter, comparitor, parameters);
                    }
                    else
                    {
                        paramPlaceholder = Parameterize(filter, comparitor, parameters);
                        // For search fields the ESCAPE clause follows any LIKE operator, declaring
                        // backslash as the escape character for the pattern; event details and
                        // comments instead decide from the placeholder text itself.
                        if (comparitor.Operator.IndexOf("LIKE") > -1)
                            escape = @" ESCAPE '\'";
                    }
                    var parmedOperator = string.Format(comparitor.Operator, paramPlaceholder);
                    sb += string.Format(" {0}{1}{2}", varname, parmedOperator, escape);
                }
                else if (searchField.SearchFieldDataType != null)
                {
                    if (filterValueType == KnownSearchFieldDataTypes.Int)
                    {
                        sb +=
                            string.Format(
                                " CONVERT(INT, {0}){1}{2}",
                                SfvValueNullReplace(varname, comparitor.Operator, searchField, filter.Value),
                                comparitor.Operator,
                                Parameterize(filter, comparitor, parameters)
                            );
                    }
                    else if (filterValueType == KnownSearchFieldDataTypes.BigInt)
                    {
                        sb +=
                         string.Format(
                             " CONVERT(BIGINT, {0}){1}{2}",
                             SfvValueNullReplace(varname, comparitor.Operator, searchField, filter.Value),
                             comparitor.Operator,
                             Parameterize(filter, comparitor, parameters)
                         );
                    }
                    else if (filterValueType == KnownSearchFieldDataTypes.Decimal)
                    {
                        sb +=
                         string.Format(
                             " CONVERT(NUMERIC(18,2), {0}){1}{2}",
                             SfvValueNullReplace(varname, comparitor.Operator, searchField, filter.Value),
                             comparitor.Operator,
                             Parameterize(filter, comparitor, parameters)
                         );
                    }
                    else if (filterValueType == KnownSearchFieldDataTypes.Float)
                    {
                        sb +=
                         string.Format(
                             " CONVERT(FLOAT, {0}){1}{2}",
                             SfvValueNullReplace(varname, comparitor.Operator, searchField, filter.Value),
                             comparitor.Operator,
                             Parameterize(filter, comparitor, parameters)
                         );
                    }
                    else
                    {
                        sb += string.Format(" {0}{1}{2}", varname, comparitor.Operator, Parameterize(filter, comparitor, parameters));
                    }
                }
                else
                {
                    sb += string.Format(" {0}{1}{2}", varname, comparitor.Operator, Parameterize(filter, comparitor, parameters));
                }

                subSql = sb;
            }
            else if (filter.FilterType == FilterType.EventDetail)
            {
                // Event detail conditions take their operator from the shared list rather than
                // from the metadata object.
                EventDetail dataType = (EventDetail)obj;
                var filterValueType = dataType.GetKnownSearchFieldDataType();
                MathematicalOperator comparitor = _mathematicalOperators.Single(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);

                var sb = string.Empty;

                // Security mask filters are handled before any template test. {FIELD} is replaced
                // by the column, and the template's remaining {0} and {1} are filled with two
                // integers from SetOperatorBitmaskAndValue. Those integers go into the SQL text
                // directly rather than through Parameterize.
                if (filterValueType == KnownSearchFieldDataTypes.SecurityMask)
                {
                    string opratorExpression = comparitor.Operator.Replace("{FIELD}", varname);
                    // A display name containing "In" means filter.Value is a JSON array of integer
                    // strings, each turned into its own condition. They are joined with OR, or
                    // with AND when the name also contains "Not". For example, ["3","-5"] gives
                    // "(cond(3,2047) OR cond(5,5))". An empty array makes Aggregate throw.
                    if (comparitor.DisplayName.IndexOf("In") > -1)
                    {
                        var securitySettings = JsonConvert.DeserializeObject<List<string>>(filter.Value);
                        var operatorPrefix = "OR";
                        if (comparitor.DisplayName.IndexOf("Not") > -1)
                        {
                            operatorPrefix = "AND";
                        }
                        sb += $"(" + securitySettings.Select((v) => SetOperatorBitmaskAndValue(opratorExpression, v)).Aggregate((v, next) => v + " " + operatorPrefix + " " + next) + ")";
                    }
                    else
                    {
                        sb += SetOperatorBitmaskAndValue(opratorExpression, filter.Value);
                    }
                }
                else if (comparitor.Operator.IndexOf("BETWEEN") > -1)
                {
                    var betweenValues = filter.Value.Split(new string[] { " - " }, StringSplitOptions.None);

                    if (!comparitor.Operator.StartsWith(" "))
                    {
                        sb += " ";
                    }

                    // Same BETWEEN handling as for search fields: the lower bound must parse as a
                    // date, and the ISNULL fallback sits one day before it.
                    var date = DateTimeOffset.Parse(betweenValues[0]);

                    sb += string.Format(
                        comparitor.Operator.Replace("FIELD", "2"),
                        Parameterize(betweenValues[0], parameters),
                        Parameterize(betweenValues[1], parameters),
                        "ISNULL(" + varname + ", '" + MakeStringSafeForTSql(date.AddDays(-1).ToString()) + "')"
                    );
                }
                else if (comparitor.Operator.IndexOf("{FIELD}") > -1)
                {
                    if (!comparitor.Operator.StartsWith(" "))
                    {
                        sb += " ";
                    }

                    if (comparitor.Operator.IndexOf("IS NULL") > -1 || comparitor.Operator.IndexOf("IS NOT NULL") > -1)
                    {
                        sb +=
                            string.Format(
                                comparitor.Operator.Replace("FIELD", "0"),
                                varname
                            );
                    }
                    else
                    {
                        // Unlike the search field branch, event detail columns here are passed
                        // without NULL substitution, so a NULL column follows plain SQL comparison
                        // rules.
                        sb +=
                            string.Format(
                                comparitor.Operator.Replace("FIELD", "1"),
                                Parameterize(filter, comparitor, parameters),
                                varname
                            );
                    }
                }
                else if (comparitor.Operator.IndexOf("{0}") > -1)
                {
                    var escape = "";
                    string paramPlaceholder;
                    if (filterValueType == KnownSearchFieldDataTypes.Int ||
                            filterValueType == KnownSearchFieldDataTypes.BigInt ||
                            filterValueType == KnownSearchFieldDataTypes.Decimal ||
                            filterValueType == KnownSearchFieldDataTypes.Float)
                    {
                        paramPlaceholder = Parameterize(filter, comparitor, parameters);
                    }
                    else
                    {
                        paramPlaceholder = Parameterize(filter, comparitor, parameters);
                        // The ESCAPE clause is added only when the placeholder text returned by
                        // Parameterize contains % or _, regardless of whether the operator is
                        // LIKE.
                        if (paramPlaceholder.Contains("%") || paramPlaceholder.Contains("_"))
                            escape = @" ESCAPE '\'";
                    }
                    var parmedOperator = string.Format(comparitor.Operator, paramPlaceholder);
                    sb += " " + varname + parmedOperator + escape;
                }
                else
                {
                    sb += " " + varname + comparitor.Operator + Parameterize(filter, comparitor, parameters);
                }

                subSql = sb;
            }
            else
            {
                EventComment eventComment = (EventComment)obj;
                var filterValueType = eventComment.GetKnownSearchFieldDataType();
                MathematicalOperator comparitor = _mathematicalOperators.Single(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);

                var sb = string.Empty;

                if (comparitor.Operator.IndexOf("BETWEEN") > -1)
                {
                    var betweenValues = filter.Value.Split(new string[] { " - " }, StringSplitOptions.None);

                    if (!comparitor.Operator.StartsWith(" "))
                    {
                        sb += " ";
                    }

                    var date = DateTimeOffset.Parse(betweenValues[0]);

                    sb += string.Format(
                        comparitor.Operator.Replace("FIELD", "2"),
                        Parameterize(betweenValues[0], parameters),
                        Parameterize(betweenValues[1], parameters),
                        string.Format("ISNULL({0}, '{1}')", varname, MakeStringSafeForTSql(date.AddDays(-1).ToString()))
                    );
                }
                else if (comparitor.Operator.IndexOf("{FIELD}") > -1)
                {
                    if (!comparitor.Operator.StartsWith(" "))
                    {
                        sb += " ";
                    }

                    if (comparitor.Operator.IndexOf("IS NULL") > -1 || comparitor.Operator.IndexOf("IS NOT NULL") > -1)
                    {
                        sb +=
                            string.Format(
                                comparitor.Operator.Replace("FIELD", "0"),
                                varname
                            );
                    }
                    else
                    {
                        sb +=
                            string.Format(
                                comparitor.Operator.Replace("FIELD", "1"),
                                Parameterize(filter, comparitor, parameters),
                                varname
                            );
                    }
                }
                else if (comparitor.Operator.IndexOf("{0}") > -1)
                {
                    var escape = "";
                    string paramPlaceholder;
                    if (filterValueType == KnownSearchFieldDataTypes.Int ||
                            filterValueType == KnownSearchFieldDataTypes.BigInt ||
                            filterValueType == KnownSearchFieldDataTypes.Decimal ||
                            filterValueType == KnownSearchFieldDataTypes.Float)
                    {
                        paramPlaceholder = Parameterize(filter, comparitor, parameters);
                    }
                    else
                    {
                        paramPlaceholder = Parameterize(filter, comparitor, parameters);
                        if (paramPlaceholder.Contains("%") || paramPlaceholder.Contains("_"))
                            escape = @" ESCAPE '\'";
                    }
                    var parmedOperator = string.Format(comparitor.Operator, paramPlaceholder);
                    sb += " " + varname + parmedOperator + escape;
                }
                else
                {
                    sb += " " + varname + comparitor.Operator + Parameterize(filter, comparitor, parameters);
                }

                // A "TextLatest" comment filter also restricts the [EC] row to the comment with
                // the newest Created value for the same event. It needs the outer query to alias
                // comments as [EC], and it is skipped when no log database is given, because the
                // subquery's table name depends on it.
                if (eventComment.Name == "TextLatest" && logDatabase != null)
                {
                    sb += " AND CommentId=(SELECT TOP 1 [EC2].[CommentId] FROM " + FormatLogDatabaseString(logDatabase, "[Comments] AS [EC2]") + " WHERE ([EC2].[EventId]=[EC].EventId) ORDER BY [EC2].[Created] Desc)";
                }
                subSql = sb;
            }
            return subSql;
        }

        /// <summary>
        /// Loads the filter's metadata by id and builds the full column expression:
        /// "[SFVn].[Value]" for search field n, "[E].[name]" or "[MTN].[Name]" for event details,
        /// and "[EC].[name]" for comments. Reading .Value on an absent id for the filter's type
        /// throws InvalidOperationException.
        /// </summary>
        private (string varname, object filterType) GetVarnameAndFilterType(Filter filter)
        {
            string varname;
            object obj;
            if (filter.FilterType == FilterType.SearchField)
            {
                var searchField = _searchFieldsContext.SelectById(filter.SearchFieldId.Value);
                obj = searchField;
                varname = FormatSearchField(filter.SearchFieldId, true);
            }
            else if (filter.FilterType == FilterType.EventDetail)
            {
                var eventDetail = _eventDetailsContext.SelectById(filter.EventDetailId.Value);
                obj = eventDetail;
                varname = FormatEventField(eventDetail.Name, true, false);
            }
            else
            {
                var eventComment = _eventCommentsContext.SelectById(filter.EventCommentId.Value);
                obj = eventComment;
                varname = FormatEventCommentField(eventComment.Name, true, false);
            }

            return (varname, obj);
        }

        /// <summary>
        /// Looks an operator up in the shared list by id; Single throws when the id is missing or
        /// duplicated.
        /// </summary>
        internal MathematicalOperator GetMathematicalOperator(int operatorId)
        {
            return _mathematicalOperators.Single(mo => mo.MathematicalOperatorId == operatorId);
        }

        /// <summary>
        /// Resolves the column and metadata first because CreateSQLWithVarname needs both to choose
        /// the SQL shape.
        /// </summary>
        internal override string CreateSQLFromFilter(Filter filter, LogDatabase logDatabase, List<string> parameters)
        {
            (string varname, object filterType) = GetVarnameAndFilterType(filter);
            return CreateSQLWithVarname(varname, filter, logDatabase, parameters, filterType);
        }

        /// <summary>
        /// Builds a comma-separated select list: each distinct (Id, Type) group-by column as
        /// "expression AS alias", then the post-group value columns, then any always-add event
        /// detail not already grouped. For example, grouping by MessageTypeName yields
        /// "[MTN].[Name] AS [MessageTypeName]", and the same text from FormatEventField stops it
        /// from being added twice.
        /// </summary>
        internal string AddGroupFilters(SearchParameters searchParameters, List<string> alwaysAddEventDetails)
        {
            var strBuilder = new List<string>();
            var groupedByEventDetails = new Dictionary<string, bool>();
            if (searchParameters.GroupBy != null && searchParameters.GroupBy.Count > 0)
            {
                //GroupBy
                foreach (var groupBy in searchParameters.GroupBy.DistinctBy(g => new { g.Id, g.Type }))
                {
                    var s = CreateDataTypeGroupBy(groupBy, true, true);
                    strBuilder.Add(s);
                    if (groupBy.Type == FilterType.EventDetail)
                    {
                        // Keys are the exact expressions produced with both flags set, which is
                        // the same form FormatEventField returns below with fullName and
                        // fullNameAs, so the duplicate check is a plain string match.
                        groupedByEventDetails[s] = true;
                    }
                }
            }

            // Post-group value columns are only emitted when at least one group-by column was
            // added, since post-group filters compare values per group.
            if (strBuilder.Count > 0)
            {
                AddPostGroupValues(searchParameters, strBuilder);
            }

            foreach (var s1 in alwaysAddEventDetails)
            {
                var eventName = FormatEventField(s1, true, true);
                if (!groupedByEventDetails.ContainsKey(eventName))
                {
                    strBuilder.Add(eventName);
                }
            }

            return string.Join(",", strBuilder);
        }

        /// <summary>
        /// Appends "column AS PostGroupValue{i}" for every post-group filter in RecursiveForEach
        /// order, so index i matches the PostGroupValue{i} references written by
        /// GetPostGroupFilters and GetPostGroupValues. A null list is replaced by a new one, and
        /// the list passed in is returned after being extended.
        /// </summary>
        internal List<string> AddPostGroupValues(SearchParameters searchParameters, List<string> strBuilder = null)
        {
            if (strBuilder == null)
            {
                strBuilder = new List<string>();
            }
            if (searchParameters.PostGroupFilterGroups != null && searchParameters.PostGroupFilterGroups.Count > 0)
            {
                RecursiveForEach(searchParameters.PostGroupFilterGroups, (postGroupFilter, pgIdx) =>
                {
                    strBuilder.Add(CreatePostGroupSqlVar(postGroupFilter, pgIdx));
                });
            }

            return strBuilder;
        }

        /// <summary>
        /// Emits outer references to the post-group values, plus a DENSE_RANK per [LATEST] or
        /// [FIRST] filter partitioned by the group-by aliases, so rank 1 marks each group's newest
        /// or oldest row. For example, filters [LATEST] then [ANY] give
        /// ",[PostGroupValue0],DENSE_RANK() ... AS PostGroupRank0,[PostGroupValue1]". Nothing is
        /// returned unless both group-by and post-group filters exist.
        /// </summary>
        internal string GetPostGroupValues(SearchParameters searchParameters, bool includeValues = true, bool includeRowNumbers = true)
        {
            if (
                searchParameters.GroupBy != null
                && searchParameters.GroupBy.Count > 0
                && searchParameters.PostGroupFilterGroups != null
                && searchParameters.PostGroupFilterGroups.Count > 0
                )
            {
                var strBuilder = new List<string>();
                RecursiveForEach(searchParameters.PostGroupFilterGroups, (postGroupFilter, pgIdx) =>
                {
                    MathematicalOperator comparitor = GetMathematicalOperator(postGroupFilter.PostGroupOperatorId);
                    if (includeValues)
                    {
                        strBuilder.Add(GetPostGroupSqlVar(pgIdx));
                    }
                    if (includeRowNumbers)
                    {
                        if (comparitor.Description == "[LATEST]")
                        {
                            strBuilder.Add("DENSE_RANK() OVER (PARTITION BY " + CreateGroupBy(searchParameters) + " " + $"ORDER BY [LogDateTime] DESC, [SequenceNo] DESC) AS PostGroupRank{pgIdx}");
                        }
                        else if (comparitor.Description == "[FIRST]")
                        {
                            strBuilder.Add("DENSE_RANK() OVER (PARTITION BY " + CreateGroupBy(searchParameters) + " " + $"ORDER BY [LogDateTime] ASC, [SequenceNo] ASC) AS PostGroupRank{pgIdx}");
                        }
                    }
                });

                var rescult = string.Join(",", strBuilder);
                // A leading comma is added only when something was produced, so the result can be
                // appended straight after an existing column list.
                return (rescult != "" ? "," : string.Empty) + rescult;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the group-by alias names, not source columns, joined by ", ". For example,
        /// search field 7 becomes "SFV7", an event detail "[LogStatusId]" and comment TextLatest
        /// "[EventCommentText]", matching the aliases AddGroupFilters defines. Unlike the other
        /// builders it does not remove duplicate entries, and a null GroupBy gives an empty string.
        /// </summary>
        internal string CreateGroupBy(SearchParameters searchParameters)
        {
            if (searchParameters.GroupBy != null)
            {
                var groupByStrBuilder = new List<string>();
                foreach (var groupBy in searchParameters.GroupBy)
                {
                    groupByStrBuilder.Add(CreateDataTypeGroupBy(groupBy, true));
                }

                return string.Join(", ", groupByStrBuilder);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the distinct group-by alias list. When getResult is set, it also fills result
        /// with "CONVERT(VARCHAR(MAX),alias) AS [Value{i}]" items and groupByNames with
        /// "[Value{i}]", numbered from 0 over distinct entries only. For example, search field 2
        /// and detail LogStatusId give "SFV2, [LogStatusId]" and "[Value0], [Value1]".
        /// </summary>
        internal string GetGroupBy(SearchParameters searchParameters, bool getResult, out string result, out string groupByNames, bool groupByResultWithAs = false, bool groupBySpecialCase = false)
        {
            var returnStrBuid = new List<string>();
            result = string.Empty;
            groupByNames = string.Empty;
            if (searchParameters.GroupBy != null && searchParameters.GroupBy.Count > 0)
            {
                //GroupBy
                var resultStrBuider = new List<string>();
                var groupByNamesStrBuilder = new List<string>();
                var groupByResults = searchParameters.GroupBy.DistinctBy(g => new { g.Id, g.Type });
                var i = 0;
                foreach (var groupBy in groupByResults)
                {
                    var resultVar = CreateDataTypeGroupBy(groupBy, true);
                    returnStrBuid.Add(resultVar);
                    if (getResult)
                    {
                        // With fullName false, the AS flag only matters for comments, choosing
                        // "[EventCommentText]" over "[Text]". The special case applies that
                        // prefixed form to comments alone, whatever groupByResultWithAs says.
                        var resultVarNStatement = CreateDataTypeGroupBy(groupBy, (groupBySpecialCase ? groupBy.Type == FilterType.EventComment : groupByResultWithAs), false);
                        resultStrBuider.Add(string.Format("CONVERT(VARCHAR(MAX),{0}) AS [Value{1}]", resultVarNStatement, i));
                        groupByNamesStrBuilder.Add(string.Format("[Value{0}]", i));
                        i++;
                    }
                }

                result = string.Join(", ", resultStrBuider);
                groupByNames = string.Join(", ", groupByNamesStrBuilder);
            }

            return string.Join(", ", returnStrBuid);
        }

        /// <summary>
        /// Builds one select per log database that fetches comments of the events listed for that
        /// database in the unique events table. Each event's comments are numbered newest first, so
        /// [EventCommentNumber]=1 is the latest. The selects are merged with UNION, which also
        /// drops exact duplicate rows.
        /// </summary>
        internal string GetWithCommentsToDisplay(List<LogDatabase> logDatabases, List<EventComment> eventComments, string uniqueEventsTableName = "[UniqueEventIds]", bool withAs = true)
        {
            if (eventComments != null && eventComments.Count > 0)
            {
                int i = 0;
                string sqlWith = string.Empty;
                foreach (LogDatabase logDatabase in logDatabases)
                {
                    string sql = string.Format(@"SELECT 
                            EC.[CommentId],EC.[EventId],EC.[Text],EC.[CreatedBy],EC.[Created]
                            ,ROW_NUMBER() OVER ( PARTITION BY EC.[EventId] ORDER BY EC.[Created] DESC ) AS [EventCommentNumber]
                        FROM {0} 
                        JOIN {1} AS [EUID] ON [EUID].[LogDatabaseId] = {2} AND [EUID].[EventId] = EC.[EventId]"
                        , FormatLogDatabaseString(logDatabase, "[Comments] AS [EC]"), uniqueEventsTableName, logDatabase.LogDatabaseId);
                    // The first select opens the text and later ones are prefixed with UNION, so
                    // the result is a single set expression without a leading UNION.
                    if (i == 0)
                    {
                        sqlWith = "(" + sql + ")\r\n";
                    }
                    else
                    {
                        sqlWith = sqlWith +
                            "UNION\r\n(" + sql + ")";
                    }

                    i++;
                }

                // With withAs false the bare query is returned for embedding; otherwise it is
                // wrapped as a further CTE named [EventComments], starting with a comma to
                // continue an existing WITH list.
                if (!withAs)
                {
                    return sqlWith;
                }

                return ", [EventComments] AS (" + sqlWith + ")";
            }

            // When no comments are requested, a single all-NULL row with the same column names
            // keeps [EventComments] referenceable by later SQL.
            var emptySQl = "SELECT NULL AS [CommentId], NULL AS [EventId], NULL AS [Text], NULL AS [CreatedBy], NULL AS [Created], NULL AS [EventCommentNumber]";

            if (!withAs)
                return emptySQl;

            return ", [EventComments] AS (" + emptySQl + ")";
        }

        /// <summary>
        /// Parses an integer and returns the template filled with two numbers. A positive value v
        /// gives (v, 2047); zero or a negative value gives its magnitude twice. For example, "5"
        /// gives (5, 2047), "-5" gives (5, 5) and "0" gives (0, 0). Non-integer text makes
        /// int.Parse throw.
        /// </summary>
        private static string SetOperatorBitmaskAndValue(string opratorExpression, string inValue)
        {
            int val12;
            int val = int.Parse(inValue);
            if (val > 0)
            {
                val12 = 2047;
            }
            else
            {
                val = -val;
                val12 = val;
            }
            return string.Format(opratorExpression, val, val12);
        }

        /// <summary>
        /// Returns an " AND column IS NOT NULL" clause for a group-by column, using the full column
        /// expression so it fits the event-level WHERE; event details and comments are resolved to
        /// names by id first.
        /// </summary>
        internal string ExcludeNullValues(SearchGroupBy groupBy)
        {
            if (groupBy.Type == FilterType.SearchField)
            {
                return " AND " + FormatSearchField(groupBy.Id, true) + " IS NOT NULL";
            }
            else if (groupBy.Type == FilterType.EventDetail)
            {
                var eventName = _eventDetailsContext.SelectById(groupBy.Id);
                return " AND " + FormatEventField(eventName.Name, true, false) + " IS NOT NULL";
            }
            else
            {
                var eventCommentName = _eventCommentsContext.SelectById(groupBy.Id);
                return " AND " + FormatEventCommentField(eventCommentName.Name, true, false) + " IS NOT NULL";

            }
        }

        /// <summary>
        /// Builds a search field column. With fullName, id 7 gives "[SFV7].[Value]", matching the
        /// join alias from JoinSearchFields; without it, id 7 gives "[Value7]". A null id leaves
        /// the number out.
        /// </summary>
        private string FormatSearchField(int? SearchFieldId, bool fullName = true)
        {
            return "[" + (fullName ? "SFV" : "Value") + (SearchFieldId?.ToString() ?? string.Empty) + "]" + (fullName ? ".[Value]" : string.Empty);
        }

        /// <summary>
        /// Builds an event column. With fullName and no alias, "ProcessingUser" is read from
        /// [E].[CreatedBy], the column GetAllFieldsInResult later aliases back. "MessageTypeName"
        /// comes from the joined [MTN].[Name], with " AS [MessageTypeName]" when both flags are
        /// set, or "[MessageTypeName]" without fullName. Any other name gives "[E].[name]" or
        /// "[name]".
        /// </summary>
        private string FormatEventField(string name, bool fullName = true, bool fullNameAs = false)
        {
            if (name == "ProcessingUser" && fullName && !fullNameAs)
            {
                name = "CreatedBy";
            }
            else if (name == "MessageTypeName")
            {
                return (fullName ? "[MTN]." : string.Empty) + "[" + (fullName ? "Name" : name) + "]" + ((fullNameAs && fullName) ? " AS [MessageTypeName]" : string.Empty);
            }
            return (fullName ? "[E]." : string.Empty) + "[" + name + "]";
        }
        /// <summary>
        /// Builds a comment column; "TextLatest" reads the Text column, with its restriction to the
        /// newest comment applied in CreateSQLWithVarname and JoinEventComment. With fullName the
        /// result is "[EC].[Text]", plus " AS [EventCommentText]" when nameAs is set. Otherwise it
        /// is "[Text]", or "[EventCommentText]" when nameAs is set.
        /// </summary>
        private string FormatEventCommentField(string name, bool fullName = true, bool nameAs = false)
        {
            if (name == "TextLatest")
            {
                name = "Text";
            }

            if (fullName)
            {
                return (fullName ? "[EC]." : string.Empty) + "[" + name + "]" + (nameAs ? " AS [EventComment" + name + "]" : string.Empty);
            }
            else
            {
                if (!nameAs)
                    return "[" + name + "]";
                return "[EventComment" + name + "]";
            }
        }

        /// <summary>
        /// Wraps a search field column in ISNULL with a substitute derived from the filter value,
        /// shifted by one so that the comparison fails for rows without a value. For example,
        /// "&gt;" with 5 substitutes 4, and "&lt;=" with 5 substitutes 6. With "&lt;&gt;" the shift
        /// is 0, so 5 is substituted and 5&lt;&gt;5 is false.
        /// </summary>
        private string SfvValueNullReplace(string varname, string @operator, SearchField searchField, string value)
        {
            string nullValueValue = @"0";
            long additon = 0;
            // The checks run from the two-character operators down, so ">=" and "<=" are matched
            // before "=", ">" and "<", and "<>" before "=". IN lists are only reached for
            // operators containing none of those characters.
            if (@operator.IndexOf(">=") > -1)
            {
                additon = -1;
            }
            else if (@operator.IndexOf("<=") > -1)
            {
                additon = 1;
            }
            else if (@operator.IndexOf("<>") > -1)
            {
                additon = 0;
            }
            else if (@operator.IndexOf("=") > -1)
            {
                additon = 1;
            }
            else if (@operator.IndexOf(">") > -1)
            {
                additon = -1;
            }
            else if (@operator.IndexOf("<") > -1)
            {
                additon = 1;
            }
            else if (@operator.IndexOf(" NOT IN (") > -1)
            {
                // For IN and NOT IN the value is a JSON array and only its first element is used,
                // or an empty string when the array is empty. NOT IN keeps it unshifted, so the
                // substitute is a member of the list and NOT IN fails.
                value = JsonConvert.DeserializeObject<List<string>>(value).FirstOrDefault() ?? "";
                additon = 0;
            }
            else if (@operator.IndexOf(" IN (") > -1)
            {
                value = JsonConvert.DeserializeObject<List<string>>(value).FirstOrDefault() ?? "";
                additon = 1;
            }

            // Numeric types keep the substitute "0" when the value does not parse. Date and Guid
            // substitutes are quoted as SQL strings. Any other data type, text fields included,
            // throws NotImplementedException, so {FIELD} templates and typed infix comparisons on
            // such fields fail here.
            var fieldDataType = searchField.GetKnownSearchFieldDataType();
            if (fieldDataType == KnownSearchFieldDataTypes.Int)
            {
                if (int.TryParse(value, out var oldValue))
                {
                    nullValueValue = (oldValue + additon).ToString();
                }
            }
            else if (fieldDataType == KnownSearchFieldDataTypes.BigInt)
            {
                if (long.TryParse(value, out var oldValue))
                {
                    nullValueValue = (oldValue + additon).ToString();
                }
            }
            else if (fieldDataType == KnownSearchFieldDataTypes.Decimal)
            {
                if (float.TryParse(value, out var oldValue))
                {
                    nullValueValue = (oldValue + additon).ToString();
                }
            }
            else if (fieldDataType == KnownSearchFieldDataTypes.Float)
            {
                if (double.TryParse(value, out var oldValue))
                {
                    nullValueValue = (oldValue + additon).ToString();
                }
            }
            else if (fieldDataType == KnownSearchFieldDataTypes.DateTimeOffset)
            {
                // Dates shift by whole days with the same sign as the numeric case. An unshifted
                // date reuses the original text, and an unparseable one falls back to a fixed
                // timestamp literal.
                if (DateTimeOffset.TryParse(value, out var oldValue))
                {
                    if (additon == 0)
                    {
                        nullValueValue = value;
                    }
                    else
                    {
                        nullValueValue = oldValue.AddDays(additon).ToString();
                    }
                }
                else
                {
                    nullValueValue = "1990-01-01T00:00:00Z";
                }

                nullValueValue = string.Format("\'{0}\'", nullValueValue);
            }
            else if (fieldDataType == KnownSearchFieldDataTypes.UniqueIdentifierOrGuid)
            {
                // Guids cannot be shifted, so a zero shift reuses the value itself. A nonzero
                // shift uses one of two fixed Guid strings, picked so the substitute differs from
                // the parsed value.
                if (Guid.TryParse(value, out var oldValue))
                {
                    if (additon == 0)
                    {
                        nullValueValue = value;
                    }
                    else if (oldValue != Guid.Empty)
                    {
                        nullValueValue = "00000000-0000-0000-0000-000000000000";
                    }
                    else
                    {
                        nullValueValue = "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF";
                    }
                }
                else
                {
                    nullValueValue = "00000000-0000-0000-0000-000000000000";
                }

                nullValueValue = string.Format("\'{0}\'", nullValueValue);
            }
            else
            {
                throw new NotImplementedException(string.Format("MISSING NULL check for {0}", fieldDataType));
            }

            return $"ISNULL({varname}, {nullValueValue})";
        }

        #endregion

        #region Post Group Filters

        /// <summary>
        /// Turns post-group filters into a chain of CTEs named [PostGroupFilter1],
        /// [PostGroupFilter2] and so on, each selecting group numbers from [SearchResult_Inner].
        /// After the first, each CTE joins the previous one, so every batch narrows the groups
        /// still kept. OR-joined filters share one batch, and AND starts a new one. The returned
        /// text starts each CTE with a comma so it continues the WITH list from
        /// StandardGroupedSelect.
        /// </summary>
        internal string GetPostGroupFilters(SearchParameters searchParameters, LogDatabase logDatabase, List<string> parameters)
        {
            if (searchParameters.PostGroupFilterGroups == null || searchParameters.PostGroupFilterGroups.Count == 0)
            {
                return string.Empty;
            }

            var result = new List<string>();

            // Nested groups are appended to items while the loop re-reads items.Count, giving a
            // breadth-first walk. It matches RecursiveForEach's order, so the counter i here
            // equals the index used for the PostGroupValue and PostGroupRank columns.
            var items = searchParameters.PostGroupFilterGroups.OrderBy(r => r.DisplayOrder).ToList();

            // Joins the pending pieces without separators because OR connectors are stored as list
            // entries of their own; GROUP BY keys come from a dictionary, so a repeated key
            // appears once.
            string ConstructFilters(List<string> w, Dictionary<string, bool> t, List<string> u)
            {
                string sql = string.Empty;
                if (w.Count > 0)
                {
                    sql += "\r\n    WHERE (" + string.Join("", w) + ")";
                }
                if (t.Count > 0)
                {
                    sql += "\r\n    GROUP BY " + string.Join(",", t.Keys.ToList());
                }
                if (u.Count > 0)
                {
                    sql += "\r\n    HAVING (" + string.Join("", u) + ")";
                }
                return sql;
            }
            int i = 0, grpIdx = 0;
            string previousGroupName = "";

            List<string> where = new List<string>();
            Dictionary<string, bool> groupBy = new Dictionary<string, bool>();
            List<string> having = new List<string>();

            // Emits the pending batch as the next CTE, then clears the three buffers; with nothing
            // pending it returns early, so the CTE counter and chain are untouched.
            void AddSeries()
            {
                var sql = ConstructFilters(where, groupBy, having);
                if (string.IsNullOrEmpty(sql))
                {
                    return;
                }
                string from = "FROM [SearchResult_Inner] SR";
                if (previousGroupName != "")
                {
                    from = "   FROM " + previousGroupName + " PG  INNER JOIN [SearchResult_Inner] SR ON (SR.[GroupNumber_Inner]=PG.[GroupNumber_Inner])";
                }

                // The pre-increment numbers CTEs from 1. The first batch reads
                // [SearchResult_Inner] alone; the second reads [PostGroupFilter1] joined to it on
                // group number, keeping only groups that passed the first batch.
                previousGroupName = $"[PostGroupFilter{++grpIdx}]";

                result.Add(
                        "," + previousGroupName + " AS(" + @"
    SELECT
        SR.[GroupNumber_Inner]
    " + from + @"
    " + sql + @"
)");

                where.Clear();
                groupBy.Clear();
                having.Clear();
            }

            for (int j = 0; j < items.Count; j++)
            {
                var group = items[j];
                if (group.FilterGroups != null)
                {
                    items.AddRange(group.FilterGroups.OrderBy(r => r.DisplayOrder).ToList());
                }

                if (group.Filters != null)
                {
                    foreach (var filter in group.Filters.OrderBy(r => r.DisplayOrder).ToList())
                    {
                        (string varname, object dataType) = GetVarnameAndFilterType(filter);
                        MathematicalOperator comparitor = GetMathematicalOperator(filter.PostGroupOperatorId);
                        string varname1 = GetPostGroupSqlVar(i);

                        // A logical operator id of 1 means AND; any other id is treated as OR.
                        string joiningOperator = (filter.LogicalOperatorId == 1 ? " AND " : " OR ");
                        // An AND filter closes the pending batch first, making the earlier
                        // conditions their own CTE; the very first filter has nothing pending, so
                        // it never triggers a flush.
                        if (where.Count > 0 || groupBy.Count > 0 || having.Count > 0)
                        {
                            if (joiningOperator == " AND ")
                            {
                                AddSeries();
                            }
                        }

                        // [LATEST] and [FIRST] test the value on the row ranked 1 by the matching
                        // PostGroupRank{i} column, so the CTE keeps a group when that newest or
                        // oldest row meets the condition.
                        if (comparitor.Description == "[LATEST]"
                            || comparitor.Description == "[FIRST]")
                        {
                            var sql = CreateSQLWithVarname(varname1, filter, logDatabase, parameters, dataType);
                            if (joiningOperator == " OR " && where.Count > 0)
                            {
                                where.Add(" OR ");
                            }

                            where.Add($"([PostGroupRank{i}]=1 AND {sql})");
                        }
                        else if (comparitor.Description == "[ANY]")
                        {
                            var sql = CreateSQLWithVarname(varname1, filter, logDatabase, parameters, dataType);
                            if (joiningOperator == " OR " && where.Count > 0)
                            {
                                where.Add(" OR ");
                            }

                            where.Add("(" + sql + ")");
                        }
                        else if (comparitor.Description == "[ALL]"
                            || comparitor.Description == "[NONE]")
                        {
                            var varname2 = "[SI]." + varname1;
                            var sql = CreateSQLWithVarname(varname2, filter, logDatabase, parameters, dataType);
                            groupBy["SR.[GroupNumber_Inner]"] = true;

                            var countEventsEqual = (comparitor.Description == "[NONE]") ? "0" : "COUNT(DISTINCT [EventId])";

                            if (joiningOperator == " OR " && having.Count > 0)
                            {
                                having.Add(" OR ");
                            }

                            having.Add("((SELECT COUNT(DISTINCT EventId) FROM [SearchResult_Inner] SI WHERE (SI.GroupNumber_Inner=SR.GroupNumber_Inner AND " + sql + "))=" + countEventsEqual + ")");
                        }

                        // The counter advances for every filter, whatever its operator, to stay
                        // aligned with the PostGroupValue{i} columns numbered by RecursiveForEach.
                        i++;
                    }

                    // A group joined by AND closes its batch after its own filters, so the next
                    // group's conditions go into a new CTE that must also be satisfied.
                    var lo2 = group.LogicalOperatorId == 1 ? " AND " : " OR ";
                    if (lo2 == " AND ")
                    {
                        AddSeries();
                    }
                }
            }

            // Flushes whatever the final OR batch left pending.
            AddSeries();

            if (result.Count > 0)
            {
                // The last CTE is renamed [PostGroupFilter_Inner], the name
                // StandardGroupedPostGroupFilter's WHERE reads. Its FROM keeps the previous CTE's
                // different name, so only its own name changes; for example, [PostGroupFilter2]
                // becomes [PostGroupFilter_Inner] while still joining [PostGroupFilter1].
                result[result.Count - 1] = result[result.Count - 1].Replace(previousGroupName, "[PostGroupFilter_Inner]");
            }
            //Take last one
            return string.Join("\r\n", result);
        }

        /// <summary>
        /// Calls forEachFunc for every filter with a running index across all groups. Groups are
        /// sorted by DisplayOrder and walked breadth-first, and the filters in each group also run
        /// in DisplayOrder. It returns false whether or not anything was visited.
        /// </summary>
        internal bool RecursiveForEach(List<FilterGroup> filterGroup, Action<Filter, int> forEachFunc)
        {
            if (filterGroup == null || filterGroup.Count == 0) return false;
            var items = filterGroup.OrderBy(r => r.DisplayOrder).ToList();
            int i = 0;
            for (int j = 0; j < items.Count(); j++)
            {
                var group = items[j];

                if (group.Filters != null)
                {
                    foreach (var filter in group.Filters.OrderBy(r => r.DisplayOrder).ToList())
                    {
                        forEachFunc(filter, i);
                        i++;
                    }
                }
                if (group.FilterGroups != null)
                {
                    items.AddRange(group.FilterGroups.OrderBy(r => r.DisplayOrder).ToList());
                }
            }

            return false;
        }

        #endregion

        #region LogDatabase

        /// <summary>
        /// Adds one LEFT JOIN per distinct search field id, aliased [SFV{id}] to match
        /// FormatSearchField. The ids come from the WHERE filter tree, the group-by entries and,
        /// when GroupBy is set, the post-group filters. For example, id 7 joins its values table ON
        /// [SFV7].[SearchFieldId]=7 and the event id. LEFT JOIN keeps events without a value,
        /// leaving the column NULL.
        /// </summary>
        internal string JoinSearchFields(LogDatabase logDatabase, SearchParameters searchParameters)
        {
            var sb = new StringBuilder();

            var searchFieldIds = SearchFieldRecursive(searchParameters.FilterGroups);

            if (searchParameters.GroupBy != null)
            {
                foreach (var group in searchParameters.GroupBy)
                {
                    if (group.Type == FilterType.SearchField)
                    {
                        searchFieldIds.Add(group.Id);
                    }
                }
                RecursiveForEach(searchParameters.PostGroupFilterGroups, (filter, idx) =>
                {
                    if (filter.FilterType == FilterType.SearchField)
                    {
                        if (filter.SearchFieldId.HasValue)
                        {
                            searchFieldIds.Add(filter.SearchFieldId.Value);
                        }
                    }
                });
            }

            foreach (var id in searchFieldIds)
            {
                sb.Append($"\r\nLEFT JOIN {GetIMLogDatabase_SearchFieldValues(logDatabase, id)} ON [SFV{id}].[SearchFieldId]={id} AND [E].[EventId] = [SFV{id}].[EventId]");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Adds a single LEFT JOIN on comments aliased [EC] when any WHERE filter, group-by entry
        /// or post-group filter is comment-based. Group-by or post-group use of comment id 4 also
        /// limits the join to each event's newest comment. WHERE filters never set that limit; they
        /// add their own through CreateSQLWithVarname.
        /// </summary>
        internal string JoinEventComment(LogDatabase logDatabase, SearchParameters searchParameters)
        {
            var sb = new StringBuilder();
            var hasEventComment = RecursiveContains(searchParameters.FilterGroups, v => v.FilterType == FilterType.EventComment);
            var hasLatestTextGroup = false;
            string eventCommentLatest = "";
            if (searchParameters.GroupBy != null)
            {
                foreach (var group in searchParameters.GroupBy)
                {
                    if (group.Type == FilterType.EventComment)
                    {
                        hasEventComment = true;
                        if (group.Id == 4)
                        {
                            hasLatestTextGroup = true;
                        }
                    }
                }
                RecursiveForEach(searchParameters.PostGroupFilterGroups, (filter, idx) =>
                {
                    if (filter.FilterType == FilterType.EventComment)
                    {
                        if (filter.EventCommentId.HasValue)
                        {
                            hasEventComment = true;
                            if (filter.EventCommentId == 4)
                            {
                                hasLatestTextGroup = true;
                            }
                        }
                    }
                });
            }

            if (hasEventComment)
            {
                if (hasLatestTextGroup)
                {
                    eventCommentLatest = "AND CommentId=(SELECT TOP 1 [TEMP].[CommentId] FROM " + FormatLogDatabaseString(logDatabase, "[Comments] AS [TEMP]") + " WHERE ([TEMP].[EventId]=[EC].EventId) ORDER BY [TEMP].[Created] Desc) ";
                }
                sb.Append($"\r\nLEFT JOIN {GetLogDatabase_EventComments(logDatabase)} ON [E].[EventId] = [EC].[EventId] {eventCommentLatest}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Joins the message types table as [MTN] when any WHERE filter, post-group filter or
        /// group-by entry uses the "MessageTypeName" event detail, which FormatEventField reads as
        /// [MTN].[Name]. The out flag reports whether the join was added, so the caller can include
        /// the column via GetAllFieldsInResult. The table name is written as is, not through
        /// FormatLogDatabaseString.
        /// </summary>
        internal string JoinMessageTypeName(SearchParameters searchParameters, out bool includeMessageTypeName)
        {
            var evMessageType = _eventDetailsContext.SelectByName("MessageTypeName");
            includeMessageTypeName = false;
            if (RecursiveContains(searchParameters.FilterGroups, f => f.FilterType == FilterType.EventDetail && f.EventDetailId == evMessageType.EventDetailId) ||
                RecursiveContains(searchParameters.PostGroupFilterGroups, f => f.FilterType == FilterType.EventDetail && f.EventDetailId == evMessageType.EventDetailId) ||
                ((searchParameters.GroupBy != null) && searchParameters.GroupBy.Any(g => g.Type == FilterType.EventDetail && g.Id == evMessageType.EventDetailId)))
            {
                includeMessageTypeName = true;
            }

            if (includeMessageTypeName)
            {
                return "\nLEFT JOIN [MessageTypes] AS [MTN] ON [E].MessageTypeId = [MTN].[MessageTypeId]";
            }
            return "";
        }

        /// <summary>
        /// The alias carries the field id so each joined value table is distinct and matches
        /// FormatSearchField's "[SFV{id}]".
        /// </summary>
        private string GetIMLogDatabase_SearchFieldValues(LogDatabase logDatabase, int searchFieldId)
        {
            return FormatLogDatabaseString(logDatabase, $"[SearchFieldValues] AS [SFV{searchFieldId}]");
        }

        /// <summary>
        /// The alias defaults to [E], the prefix FormatEventField uses for event columns.
        /// </summary>
        internal string GetLogDatabase_Events(LogDatabase logDatabase, string asName = "E")
        {
            return FormatLogDatabaseString(logDatabase, "[Events] AS [" + asName + "]");
        }

        internal string GetLogDatabase_EventComments(LogDatabase logDatabase)
        {
            return FormatLogDatabaseString(logDatabase, "[Comments] AS [EC]");
        }

        /// <summary>
        /// Builds one select per log database that fetches the requested search field values for
        /// the listed events. Values are numbered per event and field in ascending
        /// CastAndCreateCase order, so [SearchValueNumber]=1 is the lowest value. The selects are
        /// merged with UNION and, like the comments CTE, optionally wrapped as ", [SearchValues] AS
        /// (...)".
        /// </summary>
        internal string GetWithSearchValuesToDisplay(List<LogDatabase> logDatabases, List<SearchField> searchFields, string uniqueEventsTableName = "[UniqueEventIds]", bool withAs = true)
        {
            if (searchFields.Count > 0)
            {
                int i = 0;
                StringBuilder sbWith = new StringBuilder();
                foreach (LogDatabase logDatabase in logDatabases)
                {
                    // The id list is sorted descending, then Aggregate prepends each next id,
                    // which ends in ascending order: ids 9, 3, 5 sort to 9, 5, 3 and build "9",
                    // "5,9", "3,5,9".
                    string sql = $@"SELECT 
        SFV.*
        ,ROW_NUMBER() OVER (PARTITION BY SFV.[EventId], SFV.[SearchFieldId] ORDER BY SFV.[SearchFieldId]
        ,{CastAndCreateCase(searchFields)} ASC) AS [SearchValueNumber] 
    FROM {FormatLogDatabaseString(logDatabase, "[SearchFieldValues] AS [SFV]")}
    JOIN {uniqueEventsTableName} AS [EUID] ON [EUID].[LogDatabaseId] = {logDatabase.LogDatabaseId} AND [EUID].[EventId] = SFV.[EventId] AND SFV.[SearchFieldId] IN ({string.Join(",", searchFields.OrderByDescending(sf => sf.SearchFieldId).Select(tc => tc.SearchFieldId.ToString()).Aggregate((sf, next) => next + "," + sf))})";

                    if (i == 0)
                    {
                        sbWith.AppendLine(sql);
                    }
                    else
                    {
                        sbWith.AppendLine("UNION").Append(sql);
                    }

                    i++;
                }
                if (!withAs)
                {
                    return sbWith.ToString();
                }

                return string.Format(", [SearchValues] AS ({0})", sbWith);
            }

            // With no search fields requested, one all-NULL row with the same column names keeps
            // [SearchValues] referenceable.
            string emptySQL = "SELECT NULL AS [SearchFieldValueId], NULL AS [EventId], NULL AS [SearchFieldId], NULL AS [Value], NULL AS [SearchValueNumber]";
            return (withAs ? ", [SearchValues] AS (" : "") + emptySQL + (withAs ? ")" : "");
        }

        /// <summary>
        /// When every requested field shares one data type, values are ordered after conversion to
        /// that type, so Int values sort 2 before 10. Mixed types fall back to ordering the raw
        /// text.
        /// </summary>
        private string CastAndCreateCase(List<SearchField> searchFields)
        {
            var all = searchFields.GroupBy(sf => sf.GetKnownSearchFieldDataType());
            if (all.Count() == 1)
            {
                var searchFieldsByType = all.First();
                return ConvertSfvToDataType(searchFieldsByType.Key, "SFV");
            }
            else
            {
                return "SFV.[Value]";
            }
        }
        #endregion

        /// <summary>
        /// Collects search field ids depth-first from a filter tree into a set, so repeats
        /// collapse; a search field filter without an id throws at .Value.
        /// </summary>
        private HashSet<int> SearchFieldRecursive(List<FilterGroup> filterGroups)
        {
            var returnValue = new HashSet<int>();
            if (filterGroups != null)
            {
                foreach (var filterGroup in filterGroups)
                {
                    if (filterGroup.Filters != null)
                    {
                        foreach (var filter in filterGroup.Filters)
                        {
                            if (filter.FilterType == FilterType.SearchField)
                            {
                                returnValue.Add(filter.SearchFieldId.Value);
                            }
                        }
                    }
                    if (filterGroup.FilterGroups != null)
                    {
                        foreach (var x in SearchFieldRecursive(filterGroup.FilterGroups))
                        {
                            returnValue.Add(x);
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns one group-by column in one of three shapes. For search field 7: with both flags
        /// "[SFV7].[Value] AS SFV7", with only fullName "[SFV7].[Value]", otherwise the alias
        /// "SFV7". Event details and comments pass the flags to their formatters as (fullName,
        /// alias), and any other type throws NotImplementedException.
        /// </summary>
        internal string CreateDataTypeGroupBy(SearchGroupBy groupBy, bool fullNameWithAs = false, bool fullName = false)
        {
            string groupByVar;
            if (groupBy.Type == FilterType.SearchField)
            {
                groupByVar = $"SFV{groupBy.Id}";
                if (fullNameWithAs && fullName)
                {
                    groupByVar = FormatSearchField(groupBy.Id, true) + $" AS SFV{groupBy.Id}";
                }
                else if (!fullNameWithAs && fullName)
                {
                    groupByVar = FormatSearchField(groupBy.Id, true);
                }
            }
            else if (groupBy.Type == FilterType.EventDetail)
            {
                var eventDetail = _eventDetailsContext.SelectById(groupBy.Id);

                groupByVar = FormatEventField(eventDetail.Name, fullName, fullNameWithAs);
            }
            else if (groupBy.Type == FilterType.EventComment)
            {
                var eventComment = _eventCommentsContext.SelectById(groupBy.Id);

                groupByVar = FormatEventCommentField(eventComment.Name, fullName, fullNameWithAs);
            }
            else
            {
                throw new NotImplementedException("No implementation for group by event data");
            }

            return groupByVar;
        }

        /// <summary>
        /// Search field group-bys become a typed conversion of the alias by the group-by's own
        /// DataType, for example "CONVERT(INT, SFV7.[Value])" for an Int field 7. Event details and
        /// comments use their full, unaliased columns.
        /// </summary>
        internal string ConvertToDataType(SearchGroupBy groupBy)
        {
            string groupByVar;
            if (groupBy.Type == FilterType.SearchField)
            {
                groupByVar = ConvertSfvToDataType(groupBy.DataType, string.Format("SFV{0}", groupBy.Id));
            }
            else if (groupBy.Type == FilterType.EventDetail)
            {
                var eventDetail = _eventDetailsContext.SelectById(groupBy.Id);

                groupByVar = FormatEventField(eventDetail.Name, true, false);
            }
            else if (groupBy.Type == FilterType.EventComment)
            {
                var filter = _eventCommentsContext.SelectById(groupBy.Id);

                groupByVar = FormatEventCommentField(filter.Name, true, false);
            }
            else
            {
                throw new NotImplementedException("No implementation for group by event data");
            }
            return groupByVar;
        }

        /// <summary>
        /// Builds a select item for post-group filter idx, for example "[SFV7].[Value] AS
        /// PostGroupValue0". A filter whose id for its own type is missing throws
        /// NotImplementedException.
        /// </summary>
        internal string CreatePostGroupSqlVar(Filter filter, int idx)
        {
            var comment = $" AS PostGroupValue{idx}";
            string varname;
            if (filter.FilterType == FilterType.SearchField && filter.SearchFieldId.HasValue)
            {
                varname = $"{FormatSearchField(filter.SearchFieldId, true)}{comment}";
            }
            else if (filter.FilterType == FilterType.EventDetail && filter.EventDetailId.HasValue)
            {
                var eventDetail = _eventDetailsContext.SelectById(filter.EventDetailId.Value);
                varname = $"{FormatEventField(eventDetail.Name, true, false)}{comment}";
            }
            else if (filter.FilterType == FilterType.EventComment && filter.EventCommentId.HasValue)
            {
                var filterEventComment = _eventCommentsContext.SelectById(filter.EventCommentId.Value);

                varname = $"{FormatEventCommentField(filterEventComment.Name, true, false)}{comment}";
            }
            else
            {
                throw new NotImplementedException("No implementation for group by event data");
            }

            return varname;
        }

        /// <summary>
        /// The bracketed reference to the alias CreatePostGroupSqlVar defines for the same index.
        /// </summary>
        internal string GetPostGroupSqlVar(int idx)
        {
            return $"[PostGroupValue{idx}]";
        }

        /// <summary>
        /// Wraps the given alias's [Value] column in a CONVERT for its data type. NVarChar and any
        /// unlisted type return the raw column, and DateTimeOffset keeps a precision of 7.
        /// </summary>
        internal string ConvertSfvToDataType(KnownSearchFieldDataTypes dataType, string sfv)
        {
            string varname;
            if (dataType == KnownSearchFieldDataTypes.NVarChar)
            {
                varname = $"{sfv}.[Value]";
            }
            else if (dataType == KnownSearchFieldDataTypes.Int)
            {
                varname = $"CONVERT(INT, {sfv}.[Value])";
            }
            else if (dataType == KnownSearchFieldDataTypes.BigInt)
            {
                varname = $"CONVERT(BIGINT, {sfv}.[Value])";
            }
            else if (dataType == KnownSearchFieldDataTypes.Decimal)
            {
                varname = $"CONVERT(NUMERIC(18,2), {sfv}.[Value])";
            }
            else if (dataType == KnownSearchFieldDataTypes.UniqueIdentifierOrGuid)
            {
                varname = $"CONVERT(UNIQUEIDENTIFIER, {sfv}.[Value])";
            }
            else if (dataType == KnownSearchFieldDataTypes.Float)
            {
                varname = $"CONVERT(FLOAT, {sfv}.[Value])";
            }
            else if (dataType == KnownSearchFieldDataTypes.DateTimeOffset)
            {
                varname = $"CONVERT(DATETIMEOFFSET(7), {sfv}.[Value])";
            }
            else
            {
                varname = $"{sfv}.[Value]";
            }
            return varname;
        }

        /// <summary>
        /// Fills the list of event columns read from [SR], aliasing CreatedBy back to
        /// ProcessingUser and adding MessageTypeName when that join was made. allFieldsInResult
        /// gets a fixed, comma-led list of search value and comment columns. Each group-by alias is
        /// appended as ",[SR].alias" unless that text is already present, with comments taking the
        /// "[EventComment...]" form.
        /// </summary>
        internal void GetAllFieldsInResult(bool includeMessageTypeName, out string allEventDetailsInResult, out string allFieldsInResult, SearchParameters searchParameters = null)
        {
            string mtn = string.Empty;
            if (includeMessageTypeName)
            {
                mtn += ",[SR].[MessageTypeName]";
            }

            allEventDetailsInResult = @"[SR].[EventId],[SR].[LogDateTime],[SR].[SequenceNo],[SR].[AgentSourceId],[SR].[EventNumber],[SR].[LogText],[SR].[LogStatusId]
            ,[SR].[IsDeleted],[SR].[ServiceInstanceActivityId],[SR].[ServiceInstanceSequenceNo],[SR].[ProcessingMachineName],[SR].[ProcessName]
            ,[SR].[ProcessingModuleName],[SR].[ProcessingModuleType],[SR].[ProcessingTime],[SR].[ApplicationInterchangeId],[SR].[LocalInterchangeId]
            ,[SR].[EndPointURI],[SR].[EndPointName],[SR].[EndPointDirection],[SR].[EndPointId],[SR].[EventDirection]
            ,[SR].[MessageGuid],[SR].[NumberOfMessageBodies],[SR].[MessageTypeId],[SR].[OriginalMessageTypeName],[SR].[Size]
            ,[SR].[ProcessingState],[SR].[LogDatabaseId],[SR].[CreatedBy] AS [ProcessingUser]" + mtn;

            allFieldsInResult = @"
            ,[SFVC].[SearchFieldId],[SFVC].[TotalNumberOfValues],[SFV].[SearchFieldValueId]
            ,[SFV].[SearchFieldId],[SFV].[Value]
            ,[EC].[CommentId],[EC].[EventId],[EC].[Text],[EC].[CreatedBy],[EC].[Created]";
            if (searchParameters != null && searchParameters.GroupBy != null)
            {
                //GroupBy
                foreach (var groupBy in searchParameters.GroupBy)
                {
                    var f = ",[SR]." + CreateDataTypeGroupBy(groupBy, (groupBy.Type == FilterType.EventComment), false);
                    if (allEventDetailsInResult.IndexOf(f) == -1 && !string.Equals(f, "Text") && !string.Equals(f, "Created"))
                    {
                        allEventDetailsInResult += f;
                    }
                }
            }
        }

        /// <summary>
        /// Fills SQL pieces for a grouped result, defaulting the sort to ASC. With group-by values,
        /// GroupRowNumber orders rows within each group by time in that sort. GroupNumber_Inner
        /// ranks groups by the group columns descending, and the outer GroupNumber ranks them
        /// ascending. Without group-by values every piece stays empty except the plain FROM.
        /// </summary>
        internal void StandardGroupedPostGroupFilter(string postGroupFilter, string groupByValues, string sortOrderString
            , out string postGroupFilter_Inner
            , out string postGroupFrom_Inner
            , out string postGroupFrom_InnerWhere
            , out string groupNumber_Inner
            , out string groupNumber_Outer
            , out string groupRowNumber_Outer
            )
        {
            if (string.IsNullOrWhiteSpace(sortOrderString))
            {
                sortOrderString = "ASC";
            }
            postGroupFilter_Inner = string.Empty;
            postGroupFrom_InnerWhere = string.Empty;
            postGroupFrom_Inner = "FROM [SearchResult_Inner] SR";
            groupNumber_Inner = string.Empty;
            groupNumber_Outer = string.Empty;
            groupRowNumber_Outer = string.Empty;

            if (!string.IsNullOrEmpty(groupByValues))
            {
                groupRowNumber_Outer = ",ROW_NUMBER() OVER (PARTITION BY " + groupByValues + " ORDER BY [LogDateTime] " + sortOrderString + ", [SequenceNo] ASC) AS [GroupRowNumber]";

                groupNumber_Inner = ",DENSE_RANK() OVER (ORDER BY " + groupByValues + " DESC) AS [GroupNumber_Inner]";
                groupNumber_Outer = ",DENSE_RANK() OVER (ORDER BY " + groupByValues + ") AS [GroupNumber]";
            }
            // With post-group filters, the outer select keeps only groups whose inner number
            // appears in [PostGroupFilter_Inner], and the outer group number is re-ranked over the
            // remaining groups.
            if (!string.IsNullOrEmpty(postGroupFilter))
            {
                postGroupFilter_Inner = postGroupFilter;
                postGroupFrom_Inner = "FROM [SearchResult_Inner] SR";
                postGroupFrom_InnerWhere = "WHERE (SR.[GroupNumber_Inner] IN (SELECT PG.[GroupNumber_Inner] FROM [PostGroupFilter_Inner] PG))";
            }
            else if (!string.IsNullOrEmpty(groupByValues))
            {
                groupNumber_Outer = ",[GroupNumber_Inner] AS [GroupNumber]";
            }
        }

        /// <summary>
        /// Builds the start of the WITH chain. [SearchResult_Inner] takes every row of the combined
        /// log database query plus the group number and post-group value columns. It is followed by
        /// the post-group filter CTEs and then [SearchResult], which holds the distinct selected
        /// columns with outer numbering. The leading semicolon ends any earlier statement before
        /// WITH, and the text stops after [SearchResult], so a statement reading it must follow.
        /// </summary>
        internal string StandardGroupedSelect(string groupByValues, string postGroupValues, string postGroupFilter, string sortOrderString, string allEventDetailsInResult, string logDatabasesSql)
        {
            StandardGroupedPostGroupFilter(postGroupFilter, groupByValues, sortOrderString
                , out string postGroupFilter_Inner
                , out string postGroupFrom_Inner
                , out string postGroupFrom_InnerWhere
                , out string groupNumber_Inner
                , out string groupNumber_Outer
                , out string groupRowNumber_Outer
                );
            return $@";WITH [SearchResult_Inner] AS (
    SELECT 
        *
        {groupNumber_Inner}
        {postGroupValues}
    FROM ({logDatabasesSql}) AS [SRLogs]
)
{postGroupFilter_Inner}
,[SearchResult] AS (
    SELECT DISTINCT
        {allEventDetailsInResult}
        {groupNumber_Outer}
        {groupRowNumber_Outer}
    {postGroupFrom_Inner}
    {postGroupFrom_InnerWhere}
)
";
        }
    }
}
