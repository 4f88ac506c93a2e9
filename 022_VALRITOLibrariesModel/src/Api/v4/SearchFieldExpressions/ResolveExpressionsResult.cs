/*
 * Resolved expression text with its distinct values and a count.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.SearchFieldExpressions
{
	public class ResolveExpressionsResult
	{
		public string Expression { get; set; }
		public HashSet<string> Values { get; set; }
		public long NumberOfValues { get; set; }
	}
}
