/*
 * Treats two search field expression types as equal when they are the same reference or their
 * SearchFieldExpressionTypeId values match; a single null is unequal. The hash comes from that
 * same id, so it stays consistent with Equals.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config
{
    public class SearchFieldExpressionTypeComparer : IEqualityComparer<SearchFieldExpressionType>
    {
        public bool Equals(SearchFieldExpressionType x, SearchFieldExpressionType y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.SearchFieldExpressionTypeId == y.SearchFieldExpressionTypeId;
        }

        public int GetHashCode(SearchFieldExpressionType obj)
        {
            return obj.SearchFieldExpressionTypeId.GetHashCode();
        }
    }
}
