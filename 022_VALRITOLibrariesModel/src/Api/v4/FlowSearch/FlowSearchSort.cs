/*
 * ASC is 0, so an unset sort defaults to ascending.
 */
namespace VALRITO.Libraries.Model.Api.v4.FlowSearch
{
    public enum FlowSearchSort
    {
        ASC,
        DESC,
    }
}
