/*
 * Equality comparer for filters that compares every stored field except the id, including group,
 * order, operators and the linked search field, detail or comment ids. Value and Placeholder go
 * through string.Compare, so nulls compare equal to each other only. The hash combines
 * FilterGroupId and Value, both of which Equals compares, so equal filters hash alike.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares the stored data of two Filters; the id is not compared. Value and Placeholder
    /// are compared case-sensitively.
    /// </summary>
    public class Filter_Data_Comparer : IEqualityComparer<Filter>
    {
        public bool Equals(Filter x, Filter y)
        {
            if (ReferenceEquals(x, y)) { return true; }
            if (x == null || y == null) { return false; }

            // All ten id and order fields must match exactly; a filter moved to another
            // DisplayOrder is treated as different data.
            return x.SearchFieldId == y.SearchFieldId
                && x.EventDetailId == y.EventDetailId
                && x.EventCommentId == y.EventCommentId
                && x.ResourceDetailId == y.ResourceDetailId
                && x.FilterType == y.FilterType
                && x.LogicalOperatorId == y.LogicalOperatorId
                && x.MathematicalOperatorId == y.MathematicalOperatorId
                && x.PostGroupOperatorId == y.PostGroupOperatorId
                && x.FilterGroupId == y.FilterGroupId
                && x.DisplayOrder == y.DisplayOrder
                && string.Compare(x.Value, y.Value) == 0
                && string.Compare(x.Placeholder, y.Placeholder) == 0;
        }

        public int GetHashCode(Filter obj)
        {
            if (obj == null) { return 0; }
            unchecked
            {
                // Wraps silently inside unchecked, so overflow never throws; a null Value
                // contributes -1.
                return ((((int)2166136261 * 16777619) ^ obj.FilterGroupId) * 16777619)
                    ^ (obj.Value != null ? obj.Value.GetHashCode() : -1);
            }
        }
    }
}
