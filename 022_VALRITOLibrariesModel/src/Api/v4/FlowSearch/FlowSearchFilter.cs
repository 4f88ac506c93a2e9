/*
 * One flow search condition: its Order, its target by Id and Type, a joining operator, a
 * comparison operator id and a Value.
 */
using VALRITO.Libraries.Model.Config;
namespace VALRITO.Libraries.Model.Api.v4.FlowSearch
{
	public class FlowSearchFilter
	{
		public int Order { get; set; }
		public int Id { get; set; }
		public FilterType Type { get; set; }
		public FlowSearchLogicalOperator Operator { get; set; }
		public int MathematicalOperatorId { get; set; }
		public int PostGroupOperatorId { get; set; }
		public string Value { get; set; }
	}
}
