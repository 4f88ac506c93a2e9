/*
 * FilterGroup objects are compared by FilterGroupId after a reference check. Two distinct groups
 * whose ids are both null count as equal, because nullable ints with no value compare equal.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config
{
    public class FilterGroupComparer : IEqualityComparer<FilterGroup>
    {
        public bool Equals(FilterGroup x, FilterGroup y)
        {
            if (ReferenceEquals(x, y)) return true;

            return x != null && y != null && (x.FilterGroupId == y.FilterGroupId);
        }

        public int GetHashCode(FilterGroup obj)
        {
            return obj.FilterGroupId.GetHashCode();
        }
    }
}
