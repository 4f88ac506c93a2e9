/*
 * Two plain carriers: a message view id with its optional status code, and a status code with a
 * count.
 */
using System;

namespace VALRITO.Libraries.Model.Config
{
	public class MonitorStatus
	{
		public MonitorStatus()
		{
		}

		public Int32 MessageViewId { get; set; }

		public MonitorStatusCode? StatusCode { get; set; }
	}

	public class MonitorStatusCount
	{
		public MonitorStatusCount()
		{
		}

		public MonitorStatusCode? StatusCode { get; set; }

		public Int32 Count { get; set; }
	}
}
