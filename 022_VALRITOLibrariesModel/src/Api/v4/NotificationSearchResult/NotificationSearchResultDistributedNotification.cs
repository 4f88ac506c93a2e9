/*
 * A distributed notification tagged with the id of the log database that holds it.
 */
using DistributedNotification = VALRITO.Libraries.Model.Log.DistributedNotification;

namespace VALRITO.Libraries.Model.Api.v4.NotificationSearchResult
{
	public class NotificationSearchResultDistributedNotification : DistributedNotification
	{
		public int LogDatabaseId { get; set; }
	}
}
