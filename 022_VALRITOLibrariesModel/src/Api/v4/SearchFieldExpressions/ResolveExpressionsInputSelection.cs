/*
 * A text selection given by start line and character, with an optional end line and character.
 */
namespace VALRITO.Libraries.Model.Api.v4.SearchFieldExpressions
{
	public class ResolveExpressionsInputSelection
	{
		public int StartLine { get; set; }
		public int StartChar { get; set; }
		public int? EndLine { get; set; }
		public int? EndChar { get; set; }
	}
}
