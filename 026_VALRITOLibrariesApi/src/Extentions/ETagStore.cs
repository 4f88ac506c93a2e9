/*
 * Keeps a process-wide, thread-safe map from URL to ETag value, and GetValue returns null for a
 * URL that has no entry.
 */
using System.Collections.Concurrent;

namespace VALRITO.Libraries.Api.Extentions
{
    [System.Obsolete("Namespace VALRITO.Libraries.Api.Extentions is deprecated use VALRITO.Libraries.Api.Extensions instead.", true)]
    public static class ETagStore
    {
        private static readonly ConcurrentDictionary<string, string> _eTags = new ConcurrentDictionary<string, string>();

        public static void AddOrUpdate(string url, string value)
        {
            // Assigning through the indexer inserts or replaces, so only the last value stored for
            // a URL is kept.
            _eTags[url] = value;
        } 

        public static string GetValue(string url)
        {
            string value;
            if (_eTags.TryGetValue(url, out value))
            {
                return _eTags[url];
            }

            return null;
        }
    }
}
