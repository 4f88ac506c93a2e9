/*
 * Matches search field expressions by SearchFieldExpressionId alone, so two expressions with null
 * ids count as equal and share one hash.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config
{
    public class SearchFieldExpressionComparer : IEqualityComparer<SearchFieldExpression>
    {
        public bool Equals(SearchFieldExpression x, SearchFieldExpression y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // The expression text and all other fields are ignored.
            return x.SearchFieldExpressionId == y.SearchFieldExpressionId;
        }

        public int GetHashCode(SearchFieldExpression obj)
        {
            return obj.SearchFieldExpressionId.GetHashCode();
        }
    }
}
