/*
 * Notification search hit count, split per log database alongside an overall total.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.NotificationSearchResult
{
	public class NotificationSearchCount
	{
		public List<NotificationSearchCountLogDatabase> SearchCountInLogDatabases { get; set; }

		public long TotalNumberOfItemsAvailable { get; set; }
	}
}
