/*
 * Keys are equal when they are the same reference, or both are non-null with equal KeyId, and
 * hashing uses KeyId alone.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config
{
    public class KeyComparer : IEqualityComparer<Key>
    {
        public bool Equals(Key x, Key y)
        {
            if (ReferenceEquals(x, y)) return true;

            return x != null && y != null && (x.KeyId == y.KeyId);
        }

        public int GetHashCode(Key obj)
        {
            return obj.KeyId.GetHashCode();
        }
    }
}
