/*
 * Describes one log search: its time window, correlation id, and filters on databases, transport
 * contracts, message types, endpoints and log agents. It also sets grouping, ordering, paging, and
 * which event comments and search-field values to display. Group counts reuse the MonitorSearch
 * SearchCount type through an alias, so both search kinds return the same count shape.
 */
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using SearchCount = VALRITO.Libraries.Model.Log.MonitorSearch.SearchCount;

namespace VALRITO.Libraries.Model.Log.Search
{
    public class SearchGroupBy
    {
        //match on the predefined id based on the type chosen
        public int Id { get; set; }
        public FilterType Type { get; set; }
        public KnownSearchFieldDataTypes DataType { get; set; }
    }

    public class SearchGroupByCount
    {
        public List<SearchCount> SearchCount { get; set; }
        public long TotalNumberOfGroupsAvailable { get; set; }
    }

    public class SearchGroupCountFilter : GroupCountFilter
    {
    }

    public class SearchOrderBy
    {
        public int Id { get; set; }
        public FilterType Type { get; set; }
        public SearchSort Sort { get; set; }
    }
    public class SearchParameters
    {
        public Guid CorrelationId { get; set; }
        public DateTimeOffset From { get; set; }
        public DateTimeOffset To { get; set; }

        //filter relate to all 
        public List<LogDatabase> LogDatabases { get; set; }
        public List<TransportContract> TransportContracts { get; set; }
        public List<MessageType> MessageTypes { get; set; }
        public List<EndPoint> EndPoints { get; set; }
        public List<LogAgent> LogAgents { get; set; }
        public List<FilterGroup> FilterGroups { get; set; }

        /// <summary>
        /// A second filter list, held separately from FilterGroups.
        /// </summary>
        public List<FilterGroup> PostGroupFilterGroups { get; set; }

        //Grouping
        public List<SearchGroupBy> GroupBy { get; set; }
        //Only relates to bottom grouped items, all other objects will be default on first group object creation ie last event in group
        public List<SearchOrderBy> OrderBy { get; set; }

        public List<EventComment> EventCommentsToDisplay  { get; set; }
        /// <summary>
        /// Null leaves the comment count unset, which differs from zero; NumberOfSearchFieldValues
        /// works the same way.
        /// </summary>
        public int? NumberOfEventComments  { get; set; }
        public List<SearchField> SearchFieldsToDisplay { get; set; }
        public int? NumberOfSearchFieldValues  { get; set; }
        public int Page { get; set; }
        public int NumberOfItems { get; set; }
        public bool GroupHeaderLastEvent { get; set; }
        /// <summary>
        /// Starts as a filter with From and To both 0, so GroupCountFilter is never null unless a
        /// caller clears it.
        /// </summary>
        public SearchGroupCountFilter GroupCountFilter { get; set; } = new SearchGroupCountFilter() { From = 0, To = 0 };
        
    }
}
