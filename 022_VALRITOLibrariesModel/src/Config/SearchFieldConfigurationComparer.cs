/*
 * Treats search field configurations as equal when they point to the same SearchFieldId, which
 * SearchData relies on to drop repeats before writing joins.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config
{
    public class SearchFieldConfigurationComparer : IEqualityComparer<SearchFieldConfiguration>
    {
        public bool Equals(SearchFieldConfiguration x, SearchFieldConfiguration y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // Two null ids compare equal.
            return x.SearchField.SearchFieldId == y.SearchField.SearchFieldId;
        }

        public int GetHashCode(SearchFieldConfiguration obj)
        {
            return obj.SearchField.SearchFieldId.GetHashCode();
        }
    }
}
