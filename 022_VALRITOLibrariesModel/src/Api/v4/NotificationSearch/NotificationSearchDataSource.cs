/*
 * Limits a notification search to the given monitor view and alarm ids.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.NotificationSearch
{
	public class NotificationSearchDataSource
	{
		public List<int> MonitorViewIds { get; set; }
		public List<int> AlarmIds { get; set; }
	}
}
