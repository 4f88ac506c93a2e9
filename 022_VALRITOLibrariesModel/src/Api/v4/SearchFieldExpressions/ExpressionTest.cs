/*
 * Input for testing a search field expression: its type id, the expression text, message body
 * bytes, context and field values.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.SearchFieldExpressions
{
	public class ExpressionTest
	{
		public int SearchFieldExpressionTypeId { get; set; }
		public string Expression { get; set; }
		public byte[] Body { get; set; }
		public Dictionary<string, object> Context { get; set; }
		public Dictionary<string, object> FieldValues { get; set; }
	}
}
