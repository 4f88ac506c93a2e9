/*
 * Grouped counts for one log database: group and item totals and the largest and smallest group
 * sizes.
 */
namespace VALRITO.Libraries.Model.Api.v4.FlowSearchResult
{
	public class FlowSearchCountLogDatabaseGroupBy
	{
		public long TotalNumberOfGroupsAvailable { get; set; }
		public long TotalNumberOfItemsAvailable { get; set; }
		public long MaxNumberOfItemsPerGroup { get; set; }
		public long MinNumberOfItemsPerGroup { get; set; }

		public int LogDatabaseId { get; set; }
	}
}
