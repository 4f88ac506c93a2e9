/*
 * One monitor search condition: Order, target by Id and Type, logical operator, comparison
 * operator id and Value.
 */
using VALRITO.Libraries.Model.Config;
namespace VALRITO.Libraries.Model.Api.v4.MonitorSearch
{
	public class MonitorSearchFilter
	{
		public int Order { get; set; }
		public int Id { get; set; }
		public FilterType Type { get; set; }
		public MonitorSearchLogicalOperator Operator { get; set; }
		public int MathematicalOperatorId { get; set; }
		public string Value { get; set; }
	}
}
