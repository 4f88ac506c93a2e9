/*
 * A flow result event plus its row number inside its group.
 */
namespace VALRITO.Libraries.Model.Api.v4.FlowSearchResult
{
	public class FlowSearchResultGroupByEvent : FlowSearchResultEvent
	{
		public long GroupRowNumber { get; set; }
	}
}
