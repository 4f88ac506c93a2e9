/*
 * Gives two equality rules for System. SystemComparer matches by SystemId, treats the same
 * reference as equal and a single null as unequal. SystemNameComparer passes both Equals and
 * GetHashCode to Standard_UniqueName_Comparer, so its hashing stays in step with its equality.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Config.Comparers;

namespace VALRITO.Libraries.Model.Config
{
    public class SystemComparer : IEqualityComparer<System>
    {
        public bool Equals(System x, System y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return x.SystemId == y.SystemId;
        }

        public int GetHashCode(System obj)
        {
            // Systems with null ids are equal to each other and share the hash of a null Nullable,
            // which is zero.
            return obj.SystemId.GetHashCode();
        }

    }

    public class SystemNameComparer : IEqualityComparer<System>
    {
        public bool Equals(System x, System y)
        {
            // Use standard_UniqueName_comparer
            return new Standard_UniqueName_Comparer().Equals(x, y);
        }

        public int GetHashCode(System obj)
        {
            // Use standard_UniqueName_comparer
            return new Standard_UniqueName_Comparer().GetHashCode(obj);
        }

    }
}
