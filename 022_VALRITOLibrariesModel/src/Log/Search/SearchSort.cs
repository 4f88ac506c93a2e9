/*
 * ASC is 0 and DESC is 1; Descending is another name for 1.
 */
namespace VALRITO.Libraries.Model.Log.Search
{
    public enum SearchSort
    {
        ASC,
        DESC,
        Descending = DESC
    }
}
