/*
 * Comparer for search-field links that adds SearchFieldId and Order on top of the checks of
 * Standard_Data_Comparer, ignoring the link's own id.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares SearchFieldLinks by all their data; the id is not compared.
    /// </summary>
    public class SearchFieldLink_Data_Comparer : Standard_Data_Comparer, IEqualityComparer<SearchFieldLink>
    {
        public bool Equals(SearchFieldLink x, SearchFieldLink y)
        {
            if (ReferenceEquals(x, y)) { return true; }
            // The link's own fields are checked only once the base comparer's Equals accepts the
            // pair.
            if (!base.Equals(x, y)) { return false; }

            return x.SearchFieldId == y.SearchFieldId && x.Order == y.Order;
        }

        public int GetHashCode(SearchFieldLink obj)
        {
            if (obj == null) { return 0; }
            unchecked
            {
                // Folds SearchFieldId and Order into the base hash with the same FNV-style
                // multiply and xor.
                return (((base.GetHashCode(obj) * 16777619) ^ obj.SearchFieldId) * 16777619) ^ obj.Order;
            }
        }
    }
}
