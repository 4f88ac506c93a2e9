/*
 * Matches articles by Title, ignoring case; the hash lowercases the title to stay consistent with
 * that rule.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    public class Article_Title_Comparer : IEqualityComparer<Article>
    {
        public bool Equals(Article x, Article y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }


            return string.Compare(x.Title, y.Title, true) == 0;
        }

        public int GetHashCode(Article obj)
        {
            if (obj == null)
            {
                return 0;
            }
            // Every null title hashes to -1, and string.Compare treats two null titles as equal.
            if (obj.Title == null)
            {
                return -1;
            }
            return obj.Title.ToLower().GetHashCode();
        }
    }
}
