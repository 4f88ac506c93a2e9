using System.Collections.Concurrent;

namespace VALRITO.Libraries.Api.Extensions
{
    /// <summary>
    /// The last ETag seen per address, shared process-wide.
    /// </summary>
    public static class ETagStore
    {
        private static readonly ConcurrentDictionary<string, string> _eTags = new ConcurrentDictionary<string, string>();

        public static void AddOrUpdate(string url, string value)
        {
            _eTags[url] = value;
        }

        /// <summary>
        /// Null when no tag has been stored for this address.
        /// </summary>
        public static string GetValue(string url)
        {
            string value;
            return _eTags.TryGetValue(url, out value) ? value : null;
        }
    }
}
