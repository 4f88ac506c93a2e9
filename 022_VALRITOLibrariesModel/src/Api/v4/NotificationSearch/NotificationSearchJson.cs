/*
 * Notification search request: an optional time span, a monitor view and alarm data source, filter
 * groups and paging by NumberOfItems and Page.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.NotificationSearch
{
	public class NotificationSearchJson
	{
		public DateTimeOffset? From { get; set; }
		public DateTimeOffset? To { get; set; }
		public NotificationSearchDataSource DataSource { get; set; }
		public List<NotificationSearchFilterGroup> FilterGroups { get; set; }
		public int NumberOfItems { get; set; }
		public int Page { get; set; }
	}
}
