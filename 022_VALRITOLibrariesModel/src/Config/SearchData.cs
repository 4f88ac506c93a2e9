/*
 * Holds the filters, paging state and display choices of one event search, and builds T-SQL
 * fragments from the user's search fields. The lists start empty, so callers can add to them
 * without null checks. FilterJoinPart and GroupingJoinPart emit one LEFT JOIN per distinct search
 * field on the alias UDFV plus the field id. FilterWherePart, GroupingWherePart and GroupingByPart
 * then refer to those aliases, so a field's where or group-by text only works when the matching
 * join text is in the same query. Search values are spliced into the SQL as text after their
 * single quotes are doubled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VALRITO.Libraries.Model.Log;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// The search attribute/filters of a Search
    /// </summary>
    [Serializable]
    public class SearchData
    {
        /// <summary>
        /// NumberOfItems and Page start at -1 rather than zero and NumberOfItemsOffset at zero;
        /// every filter list starts empty, while LogText, OrderBy and the nullable filters stay
        /// null.
        /// </summary>
        public SearchData()
        {
            Integrations = new List<Integration>();   
            Services = new List<Service>();  
            TransportContracts = new List<TransportContract>(); 
            MessageTypes = new List<MessageType>();  
            EndPoints = new List<EndPoint>();    
            Systems = new List<System>();
            LogAgents = new List<LogAgent>();
            SearchFields = new List<SearchFieldConfiguration>();
            GroupingFields = new List<SearchFieldConfiguration>();
            Directions = new List<Direction>();
            SearchFieldsToDisplay = new List<SearchField>();
            NumberOfItems = -1;
            Page = -1;    
            NumberOfItemsOffset = 0;

        }

        /// <summary>
        /// The max number of result lines the Search side may show
        /// </summary>
        public int MaxResultRows { get; set; }

        /// <summary>
        /// The number of items the search result will or has returned
        /// </summary>
        public long NumberOfItems { get; set; }

        /// <summary>
        /// The number used as a reference when finding rows using the compounded key (ProcessedDateTime, ResourceID, InterventionID).
        /// Set by the stored procedure [GetEventsAllDirections] as NumberOfItems
        /// </summary>
        public long NumberOfItemsOffset { get; set; }

        /// <summary>
        /// The number of the first item on the result page
        /// </summary>
        public long NumberOfItemsStart { get { return NumberOfItemsTotalToCollect * (Page - 1); } }

        /// <summary>
        /// The total number of items to fetch from the SQL 
        /// </summary>
        public long NumberOfItemsTotalToCollect { get; set; }

        /// <summary>
        /// Search results page
        /// </summary>
        public long Page { get; set; }

        /// <summary>
        /// The number of the last item on the result page
        /// </summary>
        public long PageTotal { get; set; }

        /// <summary>
        /// From the search side, the user specifies a time interval (“filter choice”).
        /// There will typically be three options: last X hours, last X days, or custom
        ///  range. A custom range is where the user specifies the FromDate and ToDate.
        ///   If the FromDate and ToDate are not null, the filter choice will be ignored.
        /// </summary>
        public TimeInterval TimeInterval { get; set; }

        /// <summary>
        /// The search data filter defined by the user telling if the search should be date limited
        /// </summary>
        public bool SearchByDate { get; set; }

        /// <summary>
        /// Search by this date instead of interval. Is only taken in
        /// consideration if the TimeInterval is customInterval
        /// </summary>
        public DateTime FromDate { get; set; }

        /// <summary>
        /// Search to this date instead of interval. Is only taken in
        /// consideration if the TimeInterval is customInterval
        /// </summary>
        public DateTime ToDate { get; set; }

        /// <summary>
        /// The configuration of what MessageType(s) the search should result in.
        /// </summary>
        public List<MessageType> MessageTypes { get; set; }

        /// <summary>
        /// The filter defined by the user - what Integration(s) the search should result in
        /// </summary>
        public List<Integration> Integrations { get; set; }

        /// <summary>
        /// The search data filter defined by the user - what text should be searched for 
        /// in the log or event body
        /// </summary>
        public string LogText { get; set; }

        /// <summary>
        /// The filter defined by the user - what Direction to search in
        /// </summary>
        public List<Direction> Directions { get; set; }

        /// <summary>
        /// The filter defined by the user - what Systems to search in
        /// </summary>
        public List<System> Systems { get; set; }

        /// <summary>
        /// The filter defined by the user - what Services (Sending or Receiving) to search in
        /// </summary>
        public List<Service> Services { get; set; }

        /// <summary>
        /// The filter defined by the user - what TransportContract(s) the search should result in
        /// </summary>
        public List<TransportContract> TransportContracts { get; set; }

        /// <summary>
        /// The filter defined by the user - what EndPoint(s) the search should result in
        /// </summary>
        public List<EndPoint> EndPoints { get; set; }

        /// <summary>
        /// The filter defined by the user - what LogAgent(s) the search should result in
        /// </summary>
        public List<LogAgent> LogAgents { get; set; }

        /// <summary>
        /// The fields that are configured to display together with the search result where the column header is 
        /// the Name in the SearchField object
        /// </summary>
        public IList<SearchField> SearchFieldsToDisplay { get; set; }

        /// <summary>
        /// The search field filters, which are the user defined 'Search Fields' or 'Applied Search Fields' that the
        /// result should be constrained by.
        /// </summary>
        public IList<SearchFieldConfiguration> SearchFields { get; set; }

        /// <summary>
        /// The search field used to constrain the result with grouping so that each element 
        /// that is grouped will appear only once.
        /// </summary>
        public IList<SearchFieldConfiguration> GroupingFields { get; set; }

        /// <summary>
        /// The filter defined by the user - The sequence number (Flow leg) to search for
        /// </summary>
        public int? SequenceNo { get; set; }

        /// <summary>
        /// The filter defined by the user - The processing state to search for
        /// </summary>
        public ProcessingState? ProcessingState { get; set; }

        /// <summary>
        /// The filter defined by the user - The log status code item to search for.
        /// If LogStatusCodeOperator is set and the LogStatusCodeId is not - all items are returned disregarding the operator
        /// </summary>
        public long? LogStatusCodeId { get; set; }

        /// <summary>
        /// The filter defined by the user - The log status code operator to use in the search.
        /// If the LogStatusCodeId is not set and the LogStatusCodeOperator is set - all items are returned disregarding the operator
        /// </summary>
        public string LogStatusCodeOperator { get; set; }

        /// <summary>
        /// The ToDate value as text
        /// </summary>
        public string ToDateText
        {
            // Formats to whole seconds, so a round trip through the text drops fractional seconds.
            get { return ToDate.ToString("yyyy-MM-dd HH:mm:ss"); }
            // DateTime.Parse reads the text with the current culture and throws on text it can't
            // parse, leaving ToDate unchanged.
            set { ToDate = DateTime.Parse(value); }
        }

        /// <summary>
        /// The FromDate value as text
        /// </summary>
        public string FromDateText
        {
            get { return FromDate.ToString("yyyy-MM-dd HH:mm:ss"); }
            // Parses the same way as ToDateText and throws on unreadable text.
            set { FromDate = DateTime.Parse(value); }
        }

        /// <summary>
        /// Support method used to get the UDFV fields added to the outer select part so that we don't need to make a sub select query
        /// </summary>
        /// <returns></returns>
        public string GroupingJoinPart(string serverName, string databaseName)
        {
            // Except, with a comparer that matches on SearchFieldId, keeps grouping fields not
            // already in SearchFields and drops repeats, so no UDFV alias is joined twice next to
            // FilterJoinPart: grouping on fields 3 and 5 while field 3 is searched yields only the
            // join for 5.
            var onlyGroupFields = GroupingFields.Except(SearchFields, new SearchFieldConfigurationComparer()).ToList();

            return FieldsFilterJoinPart(onlyGroupFields);
        }

        /// <summary>
        /// Support method used to get the UDFV fields added to the where part so that we don't need to make a sub select query
        /// </summary>
        /// <returns></returns>
        public string GroupingWherePart()
        {
            // Uses the same difference as GroupingJoinPart, so each alias that method adds gets
            // its SearchFieldId condition here.
            var onlyGroupFields = GroupingFields.Except(SearchFields, new SearchFieldConfigurationComparer()).ToList();

            return FieldsFilterWhereUDFVSearchFieldId(onlyGroupFields);
        }

        /// <summary>
        /// Support method used to create the group by part of the SQL
        /// </summary>
        /// <returns></returns>
        public string GroupingByPart
        {
            get
            {
                // Stays empty when there are no grouping fields or none has a SearchField.
                var byPart = string.Empty;

                // Items whose SearchField is null are skipped, and a comma goes only before the
                // second and later entries, so the text never starts or ends with one.
                foreach (var item in GroupingFields)
                {
                    if (item.SearchField != null)
                    {
                        if (byPart.Length > 0) byPart += ",";
                        // The data type name picks the SQL cast so the maximum is taken
                        // numerically; for field 7 of type Integer this adds ' MAX(CONVERT(INT,
                        // UDFV7.[Value])) DESC ', and any other type name takes the maximum of the
                        // raw value.
                        if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Integer") == 0)
                        {
                            byPart +=
                                $" MAX(CONVERT(INT, UDFV{item.SearchField.SearchFieldId}.[Value])) DESC ";
                        }
                        else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Long Integer") == 0)
                        {
                            byPart +=
                                $" MAX(CONVERT(BIGINT, UDFV{item.SearchField.SearchFieldId}.[Value])) DESC ";
                        }
                        else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Real number with 2 decimals") == 0)
                        {
                            byPart +=
                               $" MAX(CONVERT(NUMERIC(18,2), UDFV{item.SearchField.SearchFieldId}.[Value])) DESC ";
                        }
                        else
                        {
                            byPart +=
                               $" MAX(UDFV{item.SearchField.SearchFieldId}.[Value]) DESC  ";
                        }
                    }
                }

                return byPart;
            }
        }

        /// <summary>
        /// Support method used to get the UDFV joins required in the event search only
        /// </summary>
        /// <returns></returns>
        public string FilterJoinPart
        {
            get
            {
                // Joins every distinct search field, filters and restrictions alike.
                return FieldsFilterJoinPart(SearchFields);
            }
        }

        /// <summary>
        /// Support method used to get the UDFV filter part in the select where part only
        /// </summary>
        /// <returns></returns>
        public string FilterWherePartResult { get; set; }

        /// <summary>
        /// Support method used to get the UDFV filter part in the select where part only
        /// </summary>
        /// <returns></returns>
        public string FilterWherePart
        {
            get
            {
                return FieldsFilterWherePart(SearchFields);
            }
        }

        /// <summary>
        /// Method to assist with returning the UDFV joins in the select queries
        /// </summary>
        protected virtual string FieldsFilterJoinPart(IList<SearchFieldConfiguration> searchFields)
        {
            // A null or empty list yields an empty string, so the query gets no extra joins.
            if (searchFields == null || searchFields.Count == 0)
            {
                return string.Empty;
            }

            // Distinct by SearchFieldId keeps each alias unique; two joins under the same alias
            // would make the statement invalid.
            var fields = searchFields.Distinct(new SearchFieldConfigurationComparer()).ToList();

            var udfvJoin = string.Empty;
            foreach (var item in fields)
            {
                // The token @optimizedServerDatabaseName is written as literal text, not resolved
                // here. The join matches on EventId only, and the field is pinned by the
                // SearchFieldId condition that FieldsFilterWhereUDFVSearchFieldId writes, so the
                // two must be used together.
                udfvJoin +=
                    $"LEFT JOIN @optimizedServerDatabaseName.[dbo].[SearchFieldValues] UDFV{item.SearchField.SearchFieldId} WITH (NOLOCK) ON E.[EventId] = UDFV{item.SearchField.SearchFieldId}.[EventId] ";
            }

            return udfvJoin;
        }

        /// <summary>
        /// Method to assist with creating the sql where part associated with UDFV join.
        /// </summary>
        /// <param name="searchFields"></param>
        /// <returns></returns>
        private string FieldsFilterWhereUDFVSearchFieldId(IList<SearchFieldConfiguration> searchFields)
        {
            if (searchFields == null || searchFields.Count == 0)
            {
                return string.Empty;
            }

            var fields = searchFields.Distinct(new SearchFieldConfigurationComparer()).ToList();

            var searchFieldFilter = string.Empty;
            foreach (var item in fields)
            {
                // Adds one condition per distinct field, for field 7 ' AND UDFV7.[SearchFieldId]=7
                // ', tying each alias to its own field's rows.
                searchFieldFilter +=
                      $" AND UDFV{item.SearchField.SearchFieldId}.[SearchFieldId]={item.SearchField.SearchFieldId} ";
            }

            return searchFieldFilter;
        }

        /// <summary>
        /// Method to assist with returning the SQL where part used in the select queries
        /// where the where part relates to a UDFV join.
        /// </summary>
        protected virtual string FieldsFilterWherePart(IList<SearchFieldConfiguration> searchFields)
        {
            // Builds the text in a fixed order: field id conditions first, then the
            // non-restriction filters in one AND group, then the restrictions in another, so
            // restrictions always narrow the result whatever operators the filters use.
            var udfvJoin = FieldsFilterWhereUDFVSearchFieldId(searchFields);

            IList<SearchFieldConfiguration> filterOr = (from u in searchFields.Where(u => u.IsRestriction == false)
                                                        let v = u
                                                        select v).ToList();

            // Parentheses wrap only a non-empty group, so an empty group leaves no stray ' AND
            // ()'.
            if (filterOr.Count > 0)
            {
                udfvJoin += " AND (";
            }

            udfvJoin += itemFilter(filterOr);

            if (filterOr.Count > 0)
            {
                udfvJoin += ")";
            }

            IList<SearchFieldConfiguration> filterAnd = (from u in searchFields.Where(u => u.IsRestriction == true)
                                                         let v = u
                                                         select v).ToList();

            if (filterAnd.Count > 0 && filterAnd.Count <= searchFields.Count)
            {
                udfvJoin += " AND (";
            }

            udfvJoin += itemFilter(filterAnd);

            if (filterAnd.Count > 0 && filterAnd.Count <= searchFields.Count)
            {
                udfvJoin += ")";
            }

            return udfvJoin;
        }

        /// <summary>
        /// Joins the clauses of one list. Fields are grouped by SearchFieldId, clauses inside a
        /// group are joined by each field's GroupOperator, and between groups the last field of the
        /// previous group supplies the joining operator; a null list yields an empty string.
        /// </summary>
        private string itemFilter(IList<SearchFieldConfiguration> searchFields)
        {
            if (searchFields == null)
            {
                return string.Empty;
            }

            var iteration = 0;
            var search = string.Empty;
            foreach (var fieldgroup in searchFields.GroupBy(field => field.SearchField.SearchFieldId.Value))
            {
                var searchgroup = string.Empty;
                var iteration2 = 0;
                foreach (var field in fieldgroup)
                {
                    // An operator holding {FIELD} is a template: its FIELD becomes 1, so {FIELD}
                    // turns into format slot {1}, filled with the ISNULL expression, while {0}
                    // gets the quote-doubled value; '({FIELD} > {0})' on Integer field 7 with 5
                    // becomes ' (ISNULL(UDFV7.[Value], 4) > 5)'.
                    if (field.Operator.IndexOf("{FIELD}") > -1)
                    {
                        // A leading space is added when missing so the clause doesn't run into the
                        // previous one.
                        if (!field.Operator.StartsWith(" "))
                            searchgroup += " ";
                        var searchValue = field.SearchValue;
                        var safeValue = searchValue == null ? null : MakeStringSafeForTSql(searchValue);
                        searchgroup += string.Format(field.Operator.Replace("FIELD", "1"), safeValue, UdfvValueNullReplace(field));
                    }
                    else if (field.Operator.IndexOf("{0}") > -1)
                    {
                        // An operator holding {0} gets the quote-doubled value formatted in and is
                        // appended after the field's raw value column, with no cast.
                        var fieldId = field.SearchField.SearchFieldId;
                        var safe = MakeStringSafeForTSql(field.SearchValue);
                        var test = string.Format(field.Operator, safe);

                        // For field 7, operator " LIKE '%{0}%'" and value ab, this gives "
                        // UDFV7.[Value] LIKE '%ab%'".
                        searchgroup +=
                                $" UDFV{fieldId.Value}.[Value]" + test;

                    }
                    else if (field.SearchField != null && field.SearchField.SearchFieldDataType != null)
                    {
                        // Numeric types cast the ISNULL expression and append the value unquoted:
                        // field 7 of type Integer, operator > and value 5 give ' CONVERT(INT,
                        // ISNULL(UDFV7.[Value], 4))>5'. The SearchValue getter has already checked
                        // the value as a number and throws on anything else.
                        if (string.Compare(field.SearchField.SearchFieldDataType.Name, "Integer") == 0)
                        {
                            searchgroup +=
                                " CONVERT(INT, " + UdfvValueNullReplace(field) + ")" + field.Operator + field.SearchValue;
                        }
                        else if (string.Compare(field.SearchField.SearchFieldDataType.Name, "Long Integer") == 0)
                        {
                            searchgroup +=
                                " CONVERT(BIGINT, " + UdfvValueNullReplace(field) + ")" + field.Operator + field.SearchValue;
                        }
                        else if (string.Compare(field.SearchField.SearchFieldDataType.Name, "Real number with 2 decimals") == 0)
                        {
                            searchgroup +=
                                " CONVERT(NUMERIC(18,2), " + UdfvValueNullReplace(field) + ")" + field.Operator + field.SearchValue;
                        }
                        else
                        {
                            // Other types compare the raw column to the value in single quotes,
                            // with its own quotes doubled.
                            searchgroup +=
                                    $" UDFV{field.SearchField.SearchFieldId}.[Value]{field.Operator}'{MakeStringSafeForTSql(field.SearchValue)}'";
                        }
                    }
                    else
                    {
                        searchgroup +=
                               $" UDFV{field.SearchField.SearchFieldId}.[Value]{field.Operator}'{MakeStringSafeForTSql(field.SearchValue)}'";
                    }

                    // No operator follows the last clause of a group.
                    if (iteration2 != fieldgroup.Count() - 1)
                    {
                        searchgroup += field.GroupOperator;
                    }

                    iteration2++;
                }

                search += searchgroup;

                // The separator between groups, with a trailing space, is appended only when
                // another group follows.
                if (iteration != searchFields.GroupBy(group => group.SearchField.SearchFieldId.Value).Count() - 1)
                {
                    search += fieldgroup.Last().GroupOperator + " ";
                }

                iteration++;
            }
            return search;

        }

        /// <summary>
        /// Method to assist with make data safe to be used in queries
        /// </summary>
        private string MakeStringSafeForTSql(string searchValue)
        {
            // Doubling each single quote keeps the value inside its quoted T-SQL literal, so
            // O'Brien becomes O''Brien; the value must not be null.
            return searchValue.Replace("'", "''");
        }

        /// <summary>
        /// Picks the number a missing field value is replaced with, so that a missing value never
        /// satisfies the comparison. The search value is shifted by one against the operator: &gt;
        /// on 5 uses 4, = on 5 uses 6, and &lt;&gt; keeps 5, so the comparison also leaves out a
        /// missing value.
        /// </summary>
        private string UdfvValueNullReplace(SearchFieldConfiguration item)
        {
            var value = "0";
            long i = 0;
            // Operators are checked longest first, since >= and <= also contain >, < and =, and <>
            // contains both < and >.
            if (item.Operator.IndexOf(">=") > -1)
            {
                i = -1;
            }
            else if (item.Operator.IndexOf("<=") > -1)
            {
                i = 1;
            }
            else if (item.Operator.IndexOf("<>") > -1)
            {
                i = 0;
            }
            else if (item.Operator.IndexOf("=") > -1)
            {
                i = 1;
            }
            else if (item.Operator.IndexOf(">") > -1)
            {
                i = -1;
            }
            else if (item.Operator.IndexOf("<") > -1)
            {
                i = 1;
            }

            // If the type isn't numeric or the value doesn't parse, the replacement stays 0; the
            // real-number case parses with the invariant culture, so 2.5 with > gives 1.5.
            if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Integer") == 0)
            {
                if (int.TryParse(item.SearchValue, out var result))
                {
                    value = (result + i).ToString();
                }
            }
            else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Long Integer") == 0)
            {
                if (long.TryParse(item.SearchValue, out var result1))
                {
                    value = (result1 + i).ToString();
                }
            }
            else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Real number with 2 decimals") == 0)
            {
                if (float.TryParse(item.SearchValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
                {
                    value = (result + i).ToString(CultureInfo.InvariantCulture);
                }
            }

            // For field 7 and replacement 4 this returns 'ISNULL(UDFV7.[Value], 4)'.
            return $"ISNULL(UDFV{item.SearchField.SearchFieldId.Value}.[Value], {value})";

        }

        /// <summary>
        /// The defined order by part of the source and result select statements
        /// </summary>
        public string OrderBy { get; set; }

        /// <summary>
        /// Used to decide if the SearchData is incomplete to use in a search.
        /// E.g. there are no Integrations, Services, EndPoints, MessageTypes, Systems or LogAgents
        /// that would limit the search results.
        /// </summary>
        /// <returns></returns>
        public bool IsIncomplete()
        {
            // Returns false as soon as any of the six scope lists holds an entry; Directions,
            // search fields and log text are not looked at, so a search limited only by them still
            // counts as incomplete.
            if (Integrations != null && Integrations.Count > 0)
            {
                return false;
            }
            if (Services != null && Services.Count > 0)
            {
                return false;
            }
            if (EndPoints != null && EndPoints.Count > 0)
            {
                return false;
            }
            if (MessageTypes != null && MessageTypes.Count > 0)
            {
                return false;
            }
            if (Systems != null && Systems.Count > 0)
            {
                return false;
            }
            if (LogAgents != null && LogAgents.Count > 0)
            {
                return false;
            }

            return true;
        }
    }
}
