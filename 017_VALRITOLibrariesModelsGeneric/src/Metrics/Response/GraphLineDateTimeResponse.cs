/*
 * Line graph response that adds nothing to GraphLineResponse; only the type name differs.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Response
{
    public class GraphLineDateTimeResponse : GraphLineResponse
    {
        public GraphLineDateTimeResponse() : base()
        {
        }
    }
}
