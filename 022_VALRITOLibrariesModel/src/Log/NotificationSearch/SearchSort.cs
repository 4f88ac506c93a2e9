/*
 * ASC is 0 and DESC is 1, so a default-initialized value means ascending.
 */
namespace VALRITO.Libraries.Model.Log.NotificationSearch
{
    public enum SearchSort
    {
        ASC, DESC
    }
}
