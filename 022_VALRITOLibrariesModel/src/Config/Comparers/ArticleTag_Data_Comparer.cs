/*
 * Treats two tags as equal when their IsDeleted and IsActive flags match, and ignores Name
 * entirely. Two nulls are equal; a null and a non-null are not. The hash mixes the same two flags,
 * so tags that are equal always hash alike.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    public class ArticleTag_Data_Comparer : IEqualityComparer<ArticleTag>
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

            if (x.IsDeleted != y.IsDeleted)
            {
                return false;
            }
            if (x.IsActive != y.IsActive)
            {
                return false;
            }

            return true;
        }

        public int GetHashCode(ArticleTag obj)
        {
            if (obj == null)
            {
                return 0;
            }

            // Each flag is mixed in by multiplying the running value by the prime and XORing in
            // the flag's hash. The result depends on field order, and the multiplication wraps on
            // overflow.
            const int hash = unchecked((int)2166136261);
            const int prime = 16777619;

            int hashValue = hash;

            hashValue = (hashValue * prime) ^ (obj.IsDeleted.GetHashCode());
            hashValue = (hashValue * prime) ^ (obj.IsActive.GetHashCode());

            return hashValue;
        }
    }
}
