/*
 * Names one item, by Id and Type, and the sort direction to order by.
 */
using VALRITO.Libraries.Model.Config;
namespace VALRITO.Libraries.Model.Api.v4.FlowSearch
{
	public class FlowSearchOrderBy
	{
		public int Id { get; set; }
		public FilterType Type { get; set; }
		public FlowSearchSort Sort { get; set; }
	}
}
