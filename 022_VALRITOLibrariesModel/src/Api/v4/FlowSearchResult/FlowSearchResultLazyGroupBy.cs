/*
 * Summary of one result group: its number, grouped-by values, first and last log times, event
 * count, events and a status code type.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.Model.Api.v4.FlowSearchResult
{
	public class FlowSearchResultLazyGroupBy
	{
		public long GroupNumber { get; set; }
		public List<string> Values { get; set; }
		public DateTimeOffset FirstLogDateTime { get; set; }
		public DateTimeOffset LastLogDateTime { get; set; }
		public long NumberOfEvents { get; set; }
		public List<FlowSearchResultGroupByEvent> Events { get; set; }
		public LogStatusCodeType LogStatusCodeType { get; set; }
	}
}
