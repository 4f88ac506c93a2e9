namespace VALRITO.Libraries.Plugins.Core.SearchFieldExpressionTypes.Models
{
    /// <summary>
    /// A selected range in text; the end may be left open.
    /// </summary>
    public class InputSelection
    {
        public int StartLine { get; set; }
        public int StartChar { get; set; }
        public int? EndLine { get; set; }
        public int? EndChar { get; set; }
    }
}
