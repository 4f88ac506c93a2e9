/*
 * Notification search item count for one log database.
 */
namespace VALRITO.Libraries.Model.Api.v4.NotificationSearchResult
{
	public class NotificationSearchCountLogDatabase
	{
		public long TotalNumberOfItemsAvailable { get; set; }

		public int LogDatabaseId { get; set; }
	}
}
