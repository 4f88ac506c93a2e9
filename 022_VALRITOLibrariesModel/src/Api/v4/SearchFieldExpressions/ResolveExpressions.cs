/*
 * Input for resolving expressions: a type id, the current expression, a body with a selected
 * range, and a context with a selected key and a selected range within its value.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.SearchFieldExpressions
{
	public class ResolveExpressions
	{
		public int SearchFieldExpressionTypeId { get; set; }
		public string CurrentExpression { get; set; }
		public byte[] Body { get; set; }
		public ResolveExpressionsInputSelection BodyInputSelection { get; set; }
		public Dictionary<string, object> Context { get; set; }
		public string ContextKeySelected { get; set; }
		public ResolveExpressionsInputSelection ContextValueInputSelection { get; set; }
	}
}
