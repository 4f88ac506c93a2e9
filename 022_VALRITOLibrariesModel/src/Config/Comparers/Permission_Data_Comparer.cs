/*
 * Equality comparer for permissions that compares parent, role, object type, object id and the
 * permitted flag, ignoring the permission id and any child permissions. The hash is built from
 * object type, object id and permitted.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares the stored data of two Permissions; the id and the child permissions are not
    /// compared.
    /// </summary>
    public class Permission_Data_Comparer : IEqualityComparer<Permission>
    {
        public bool Equals(Permission x, Permission y)
        {
            if (ReferenceEquals(x, y)) { return true; }
            if (x == null || y == null) { return false; }

            return x.ParentPermissionId == y.ParentPermissionId
                && x.RoleId == y.RoleId
                && x.ObjectType == y.ObjectType
                && x.ObjectId == y.ObjectId
                && x.Permitted == y.Permitted;
        }

        public int GetHashCode(Permission obj)
        {
            if (obj == null) { return 0; }
            unchecked
            {
                // ObjectId and Permitted are xored in after the last multiply, so swapping their
                // hash values gives the same result; Equals still separates them.
                return ((((int)2166136261 * 16777619) ^ obj.ObjectType.GetHashCode()) * 16777619)
                    ^ obj.ObjectId.GetHashCode() ^ obj.Permitted.GetHashCode();
            }
        }
    }
}
