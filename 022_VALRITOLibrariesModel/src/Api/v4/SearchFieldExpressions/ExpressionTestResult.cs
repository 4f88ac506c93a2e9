/*
 * Result of an expression test: the distinct values found and a count.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.SearchFieldExpressions
{
	public class ExpressionTestResult
	{
		public HashSet<string> Values { get; set; }
		public long NumberOfValues { get; set; }
	}
}
