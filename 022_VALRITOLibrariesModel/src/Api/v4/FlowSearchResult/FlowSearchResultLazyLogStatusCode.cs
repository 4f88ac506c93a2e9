/*
 * Pairs a log agent value id with a long status value.
 */
namespace VALRITO.Libraries.Model.Api.v4.FlowSearchResult
{
	public class FlowSearchResultLazyLogStatusCode
	{
		public int LogAgentValueId { get; set; }
		public long LogStatus { get; set; }
	}
}
