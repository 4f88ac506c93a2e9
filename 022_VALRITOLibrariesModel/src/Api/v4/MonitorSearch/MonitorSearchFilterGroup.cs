/*
 * Monitor search filter group; groups nest through FilterGroups, forming a tree of conditions of
 * any depth.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.MonitorSearch
{
	public class MonitorSearchFilterGroup
	{
		public int Order { get; set; }
		public MonitorSearchLogicalOperator Operator { get; set; }
		public List<MonitorSearchFilterGroup> FilterGroups { get; set; }
		public List<MonitorSearchFilter> Filters { get; set; }
	}
}
