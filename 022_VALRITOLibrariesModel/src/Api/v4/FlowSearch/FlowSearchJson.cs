/*
 * The full flow search request: a time span or interval, a data source, filter groups applied
 * before and after grouping, grouping, ordering and paging.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.FlowSearch
{
	public class FlowSearchJson
	{
		public DateTimeOffset? From { get; set; }
		public DateTimeOffset? To { get; set; }
		public int? TimeIntervalId { get; set; }
		public FlowSeachDataSource DataSource { get; set; }
		public List<FlowSearchFilterGroup> FilterGroups { get; set; }
		public List<FlowSearchFilterGroup> PostGroupFilterGroups { get; set; }
		public bool IsPartOfGroup { get; set; }
		public List<FlowSearchGroupBy> GroupBy { get; set; }
		/// <summary>
		/// Starts as a new instance with From and To at 0, so it is not null unless a caller sets
		/// it to null.
		/// </summary>
		public FlowSearchGroupCountFilter GroupCountFilter { get; set; } = new FlowSearchGroupCountFilter() { From = 0, To = 0 };
		public List<FlowSearchOrderBy> OrderBy { get; set; }
		public bool GroupSortByDescending { get; set; }
		public bool GroupHeaderLastEvent { get; set; }
		public int? NumberOfSearchFieldValues { get; set; }
		public int NumberOfItems { get; set; }
		public int Page { get; set; }
	}
}
