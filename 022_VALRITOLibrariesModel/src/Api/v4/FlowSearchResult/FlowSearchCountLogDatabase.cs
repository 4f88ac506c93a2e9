/*
 * Item count for one log database, identified by LogDatabaseId.
 */
namespace VALRITO.Libraries.Model.Api.v4.FlowSearchResult
{
	public class FlowSearchCountLogDatabase
	{
		public long TotalNumberOfItemsAvailable { get; set; }

		public int LogDatabaseId { get; set; }
	}
}
