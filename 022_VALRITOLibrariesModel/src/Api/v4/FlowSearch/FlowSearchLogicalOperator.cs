/*
 * AND is 1, OR is 2; the default 0 matches neither.
 */
namespace VALRITO.Libraries.Model.Api.v4.FlowSearch
{
    public enum FlowSearchLogicalOperator
    {
        AND = 1,
        OR = 2
    }
}
