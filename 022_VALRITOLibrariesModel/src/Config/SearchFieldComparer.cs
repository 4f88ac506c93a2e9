/*
 * Matches search fields by SearchFieldId alone; the same reference is equal and a single null is
 * unequal. Because error is set to true, any use of this class is a compile error.
 */
using System;
using System.Collections.Generic;
namespace VALRITO.Libraries.Model.Config
{
    [Obsolete("Use SearchField_Id_Comparer instead", error: true)]
    public class SearchFieldComparer : IEqualityComparer<SearchField>
    {
        public bool Equals(SearchField x, SearchField y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.SearchFieldId == y.SearchFieldId;
        }

        public int GetHashCode(SearchField obj)
        {
            return obj.SearchFieldId.GetHashCode();
        }
    }
}
