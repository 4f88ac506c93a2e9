/*
 * These are the priority choices for Cache.Add, which maps NotRemovable to
 * CacheItemPriority.NotRemovable.
 */
namespace VALRITO.Libraries.Api.Extentions
{
    [System.Obsolete("Namespace VALRITO.Libraries.Api.Extentions is deprecated use VALRITO.Libraries.Api.Extensions instead.", true)]
    public enum CachePriority
    {
        Default,
        NotRemovable
    }
}
