using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares custom fields as set on a repository item: the same field with the same values
    /// (compared by data, in any order).
    /// </summary>
    public class CustomField_InItem_Comparer : IEqualityComparer<CustomField>
    {
        public bool Equals(CustomField x, CustomField y)
        {
            if (ReferenceEquals(x, y)) { return true; }
            if (x == null || y == null) { return false; }
            if (x.CustomFieldId != y.CustomFieldId) { return false; }

            return InItem.SameValues(x.CustomValues, y.CustomValues);
        }

        public int GetHashCode(CustomField obj)
        {
            return obj == null ? 0 : obj.CustomFieldId.GetHashCode();
        }
    }

    /// <summary>
    /// Compares custom meta data as set on a repository item: the same meta data with the same
    /// values (compared by data, in any order).
    /// </summary>
    public class CustomMetaData_InItem_Comparer : IEqualityComparer<CustomMetaData>
    {
        public bool Equals(CustomMetaData x, CustomMetaData y)
        {
            if (ReferenceEquals(x, y)) { return true; }
            if (x == null || y == null) { return false; }
            if (x.CustomMetaDataId != y.CustomMetaDataId) { return false; }

            return InItem.SameValues(x.CustomValues, y.CustomValues);
        }

        public int GetHashCode(CustomMetaData obj)
        {
            return obj == null ? 0 : obj.CustomMetaDataId.GetHashCode();
        }
    }

    internal static class InItem
    {
        /// <summary>
        /// Null and empty value lists count as the same.
        /// </summary>
        internal static bool SameValues(IEnumerable<CustomValue> x, IEnumerable<CustomValue> y)
        {
            var comparer = new CustomValue_Data_Comparer(false);
            x = x ?? Enumerable.Empty<CustomValue>();
            y = y ?? Enumerable.Empty<CustomValue>();
            return !x.Except(y, comparer).Any() && !y.Except(x, comparer).Any();
        }
    }
}
