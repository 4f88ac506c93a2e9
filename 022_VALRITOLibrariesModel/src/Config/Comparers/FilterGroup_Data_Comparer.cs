using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares the stored data of two FilterGroups; the id, the filters and the child groups are
    /// not compared, as they are saved on their own.
    /// </summary>
    public class FilterGroup_Data_Comparer : IEqualityComparer<FilterGroup>
    {
        public bool Equals(FilterGroup x, FilterGroup y)
        {
            if (ReferenceEquals(x, y)) { return true; }
            if (x == null || y == null) { return false; }

            return x.LogicalOperatorId == y.LogicalOperatorId
                && x.MessageViewId == y.MessageViewId
                && x.IsPostGroup == y.IsPostGroup
                && x.ParentFilterGroupId == y.ParentFilterGroupId
                && x.DisplayOrder == y.DisplayOrder
                && x.RestrictionType == y.RestrictionType;
        }

        public int GetHashCode(FilterGroup obj)
        {
            if (obj == null) { return 0; }
            unchecked
            {
                return ((((int)2166136261 * 16777619) ^ obj.MessageViewId) * 16777619) ^ obj.DisplayOrder;
            }
        }
    }
}
