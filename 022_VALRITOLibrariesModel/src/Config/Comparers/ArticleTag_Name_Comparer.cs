/*
 * Matches tags by Name, ignoring case, so "Urgent" equals "URGENT". The hash lowercases the name
 * to stay consistent with that rule.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    public class ArticleTag_Name_Comparer : IEqualityComparer<ArticleTag>
    {
        public bool Equals(ArticleTag x, ArticleTag y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }


            return string.Compare(x.Name, y.Name, true) == 0;
        }

        public int GetHashCode(ArticleTag obj)
        {
            if (obj == null)
            {
                return 0;
            }
            // Both Equals and the hash treat null names as matching: string.Compare ranks two
            // nulls as equal, and every null name hashes to -1.
            if (obj.Name == null)
            {
                return -1;
            }
            return obj.Name.ToLower().GetHashCode();
        }
    }
}
