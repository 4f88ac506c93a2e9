using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Common.Generic
{
    public static class KeyValuePairs
    {
        /// <summary>
        /// The pairs as "key = value", separated by ", ", e.g. "0 = Send, 1 = Receive".
        /// </summary>
        public static string KeyValuePairToString<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs)
        {
            return string.Join(", ", pairs.Select(p => $"{p.Key} = {p.Value}"));
        }
    }
}
