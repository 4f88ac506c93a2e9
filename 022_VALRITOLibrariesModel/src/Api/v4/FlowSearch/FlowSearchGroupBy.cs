/*
 * Names one item, by Id and Type, to group flow results by.
 */
using VALRITO.Libraries.Model.Config;
namespace VALRITO.Libraries.Model.Api.v4.FlowSearch
{
	public class FlowSearchGroupBy
	{
		public int Id { get; set; }
		public FilterType Type { get; set; }
	}
}
