/*
 * Grouped flow search count: a breakdown per log database, plus totals of groups and items and the
 * largest and smallest group sizes.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.FlowSearchResult
{
	public class FlowSearchCountGroupBy
	{
		public List<FlowSearchCountLogDatabaseGroupBy> SearchCountInLogDatabases { get; set; }

		public long TotalNumberOfGroupsAvailable { get; set; }
		public long TotalNumberOfItemsAvailable { get; set; }
		public long MaxNumberOfItemsPerGroup { get; set; }
		public long MinNumberOfItemsPerGroup { get; set; }
	}
}
