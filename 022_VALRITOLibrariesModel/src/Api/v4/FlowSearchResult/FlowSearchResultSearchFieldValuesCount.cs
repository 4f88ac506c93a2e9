/*
 * How many values one search field holds, by SearchFieldId.
 */
namespace VALRITO.Libraries.Model.Api.v4.FlowSearchResult
{
	public class FlowSearchResultSearchFieldValuesCount
	{
		public int SearchFieldId { get; set; }
		public int TotalNumberOfValues { get; set; }
	}
}
