/*
 * Audit log search request: an optional time span, user, level and function lists, operation text,
 * an optional correlation id, an order-by string and paging.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.LogAuditSearch
{
	public class LogAuditSearchJson
	{
		public DateTimeOffset? From { get; set; }
		public DateTimeOffset? To { get; set; }
		public List<string> Users { get; set; }
		public List<int> Levels { get; set; }
		public string Operation { get; set; }
		public List<string> Functions { get; set; }
		public Guid? CorrelationId { get; set; }
		public string OrderBy { get; set; }
		public int NumberOfItems { get; set; }
		public int Page { get; set; }
	}
}
