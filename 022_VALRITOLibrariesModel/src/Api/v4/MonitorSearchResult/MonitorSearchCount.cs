/*
 * Monitor search hit count, split per log database alongside an overall total.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.MonitorSearchResult
{
	public class MonitorSearchCount
	{
		public List<MonitorSearchCountLogDatabase> SearchCountInLogDatabases { get; set; }

		public long TotalNumberOfItemsAvailable { get; set; }
	}
}
