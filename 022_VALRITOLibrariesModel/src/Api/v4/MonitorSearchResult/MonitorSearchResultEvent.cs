/*
 * A monitor event tagged with the log database it came from.
 */
using MonitorEvent = VALRITO.Libraries.Model.Log.MonitorEvent;

namespace VALRITO.Libraries.Model.Api.v4.MonitorSearchResult
{
	public class MonitorSearchResultEvent : MonitorEvent
	{
		public int LogDatabaseId { get; set; }
	}
}
