/*
 * Monitor search request: an optional time span, a data source, filter groups and paging by
 * NumberOfItems and Page.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.MonitorSearch
{
	public class MonitorSearchJson
	{
		public DateTimeOffset? From { get; set; }
		public DateTimeOffset? To { get; set; }
		public MonitorSearchDataSource DataSource { get; set; }
		public List<MonitorSearchFilterGroup> FilterGroups { get; set; }
		public int NumberOfItems { get; set; }
		public int Page { get; set; }
	}
}
