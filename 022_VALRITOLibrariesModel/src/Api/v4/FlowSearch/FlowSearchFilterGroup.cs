/*
 * A flow search filter group; groups nest through FilterGroups, so filters can form a tree of any
 * depth.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.FlowSearch
{
	public class FlowSearchFilterGroup
	{
		public int Order { get; set; }
		public FlowSearchLogicalOperator Operator { get; set; }
		public List<FlowSearchFilterGroup> FilterGroups { get; set; }
		public List<FlowSearchFilter> Filters { get; set; }
	}
}
