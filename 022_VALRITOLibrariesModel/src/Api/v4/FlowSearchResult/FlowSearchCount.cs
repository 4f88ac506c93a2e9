/*
 * Flow search hit count, broken down per log database alongside an overall total.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.FlowSearchResult
{
	public class FlowSearchCount
	{
		public List<FlowSearchCountLogDatabase> SearchCountInLogDatabases { get; set; }

		public long TotalNumberOfItemsAvailable { get; set; }
	}
}
