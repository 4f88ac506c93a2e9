/*
 * Treats two articles as equal when their Content matches case-sensitively, their IsDeleted and
 * IsActive flags match, and their tag sets match by name. Tags are compared with
 * ArticleTag_Name_Comparer, ignoring case. Title is not compared. The hash uses the same four
 * parts, so equal articles share a hash.
 */
using VALRITO.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    public class Article_Data_Comparer : IEqualityComparer<Article>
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

            if (string.Compare(x.Content, y.Content, false) != 0)
            {
                return false;
            }
            if (x.IsDeleted != y.IsDeleted)
            {
                return false;
            }
            if (x.IsActive != y.IsActive)
            {
                return false;
            }

            {
                var _articleTagComparer = new ArticleTag_Name_Comparer();
                // Except yields the distinct tags of one list that are missing from the other.
                // Checking both directions gives set equality that ignores order and duplicates,
                // so [a, A, b] equals [B, a]. Neither ArticleTags list may be null.
                var _accounted = x.ArticleTags.Except(y.ArticleTags, _articleTagComparer);
                var _notAccounted = y.ArticleTags.Except(x.ArticleTags, _articleTagComparer);

                if (_accounted.Count() > 0 || _notAccounted.Count() > 0)
                {
                    Trace.WriteLine("TransportContract - mismatch on Article Tags");
                    return false;
                }
            }

            return true;
        }

        public int GetHashCode(Article obj)
        {
            if (obj == null)
            {
                return 0;
            }
            const int hash = unchecked((int)2166136261);
            const int prime = 16777619;

            int hashValue = hash;

            var _articleTagComparer = new ArticleTag_Name_Comparer();
            int tagHash = 0;
            // Distinct uses the same comparer, so "A" and "a" count once, as they do in Equals.
            // The per-tag hashes are summed, so tag order does not change the result.
            foreach (var _articleTag in obj.ArticleTags.Distinct(_articleTagComparer))
            {
                tagHash = unchecked(tagHash + _articleTagComparer.GetHashCode(_articleTag));
            }
            hashValue = (hashValue * prime) ^ tagHash;
            // A null Content adds -2 in place of a string hash.
            hashValue = (hashValue * prime) ^ (obj.Content != null ? obj.Content.GetHashCode() : -2);
            hashValue = (hashValue * prime) ^ (obj.IsDeleted.GetHashCode());
            hashValue = (hashValue * prime) ^ (obj.IsActive.GetHashCode());

            return hashValue;
        }
    }
}
