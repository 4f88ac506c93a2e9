/*
 * Matches search field expression types by the PluginGUID of their Assembly and ignores their ids,
 * so types from the same plugin compare equal. Unless the two are the same reference or one is
 * null, both need a non-null Assembly.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config
{
    public class SearchFieldExpressionTypeGUIDComparer : IEqualityComparer<SearchFieldExpressionType>
    {
        public bool Equals(SearchFieldExpressionType x, SearchFieldExpressionType y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return x.Assembly.PluginGUID.Equals(y.Assembly.PluginGUID);
        }

        public int GetHashCode(SearchFieldExpressionType obj)
        {
            return obj.Assembly.PluginGUID.GetHashCode();
        }
    }
}
