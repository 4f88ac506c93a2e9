/*
 * Operators start at 1; an unset zero value names neither member.
 */
namespace VALRITO.Libraries.Model.Api.v4.MonitorSearch
{
    public enum MonitorSearchLogicalOperator
    {
        AND = 1,
        OR = 2
    }
}
