/*
 * Picks the priority that Cache.Add gives an entry in MemoryCache.
 */
namespace VALRITO.Libraries.Api.Extensions
{
    public enum CachePriority
    {
        Default,
        /// <summary>
        /// Cache.Add maps every value other than Default to NotRemovable.
        /// </summary>
        NotRemovable
    }
}
