using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Log.MonitorSearch
{
    /// <summary>
    /// Item count for one log database within a monitor search.
    /// </summary>
    public class SearchCount
    {
        public long TotalNumberOfItemsAvailable { get; set; }
        public int LogDatabaseId { get; set; }
    }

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

    public class SearchOrderBy
    {
        public int Id { get; set; }
        public FilterType Type { get; set; }
        public SearchSort Sort { get; set; }
    }

    /// <summary>
    /// Search request for monitored resources, narrowed by log database, resource and filter group.
    /// </summary>
    public class SearchParameters
    {
        public Guid CorrelationId { get; set; }
        public DateTimeOffset From { get; set; }
        public DateTimeOffset To { get; set; }

        //filter relate to all
        public List<LogDatabase> LogDatabases { get; set; }
        public List<SearchResources> Resources { get; set; }
        public List<FilterGroup> FilterGroups { get; set; }

        //Grouping
        public List<SearchGroupBy> GroupBy { get; set; }
        //Only relates to bottom grouped items, all other objects will be default on first group object creation ie last event in group
        public List<SearchOrderBy> OrderBy { get; set; }
        public int Page { get; set; }
        public int NumberOfItems { get; set; }
    }

    /// <summary>
    /// One resource to include in a monitor search; CategoryId and ApplicationId are null when not
    /// given.
    /// </summary>
    public class SearchResources
    {
        public int ResourceId { get; set; }
        //MonitorAgent is only required so that we can get the correct stylesheet for the resource when we use repository search to get the formatted value
        public int MonitorAgentId { get; set; }
        public int? CategoryId { get; set; }
        public int? ApplicationId { get; set; }
    }
}
