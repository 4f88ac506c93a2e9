using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Log.NotificationSearch
{
    /// <summary>
    /// Item count for one log database, so a search over several databases returns one entry per
    /// database.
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
    /// Search request for notifications, narrowed by log database, alarm and monitor view.
    /// </summary>
    public class SearchParameters
    {
        public Guid CorrelationId { get; set; }
        public DateTimeOffset From { get; set; }
        public DateTimeOffset To { get; set; }

        //filter relate to all
        public List<LogDatabase> LogDatabases { get; set; }
        public List<Alarm> Alarms { get; set; }
        public List<MonitorView> MonitorViews { get; set; }

        //Grouping
        public List<SearchGroupBy> GroupBy { get; set; }
        //Only relates to bottom grouped items, all other objects will be default on first group object creation ie last event in group
        public List<SearchOrderBy> OrderBy { get; set; }
        /// <summary>
        /// Page starts at 0 unless the caller sets it.
        /// </summary>
        public int Page { get; set; } = 0;
        public int NumberOfItems { get; set; }

    }
}
