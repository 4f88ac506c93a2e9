/*
 * Notification search filter group; FilterGroups holds child groups, so conditions form a tree of
 * any depth.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.NotificationSearch
{
	public class NotificationSearchFilterGroup
	{
		public int Order { get; set; }
		public NotificationSearchLogicalOperator Operator { get; set; }
		public List<NotificationSearchFilterGroup> FilterGroups { get; set; }
		public List<NotificationSearchFilter> Filters { get; set; }
	}
}
