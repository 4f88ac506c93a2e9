/*
 * Two Filter objects are equal when they are the same reference, or both are non-null with equal
 * FilterId, and the hash is taken from that id.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config
{
    public class FilterComparer : IEqualityComparer<Filter>
    {
        public bool Equals(Filter x, Filter y)
        {
            if (ReferenceEquals(x, y)) return true;

            return x != null && y != null && (x.FilterId == y.FilterId);
        }

        public int GetHashCode(Filter obj)
        {
            return obj.FilterId.GetHashCode();
        }
    }
}
