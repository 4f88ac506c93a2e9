/*
 * Monitor search item count for one log database.
 */
namespace VALRITO.Libraries.Model.Api.v4.MonitorSearchResult
{
	public class MonitorSearchCountLogDatabase
	{
		public long TotalNumberOfItemsAvailable { get; set; }

		public int LogDatabaseId { get; set; }
	}
}
