/*
 * Selects the resources a monitor search covers, by resource, monitor agent, category and
 * application ids.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.MonitorSearch
{
	public class MonitorSearchDataSource
	{
		public List<int> ResourceIds { get; set; }
		public List<int> MonitorAgentIds { get; set; }
		public List<int> CategoryIds { get; set; }
		public List<int> ApplicationIds { get; set; }
	}
}
