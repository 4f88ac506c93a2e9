/*
 * One group of flow search results: its number, its grouped-by values and its member events.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.FlowSearchResult
{
	public class FlowSearchResultGroupBy
	{
		public long GroupNumber { get; set; }
		public List<string> Values { get; set; }
		public List<FlowSearchResultGroupByEvent> Events { get; set; }
	}
}
