/*
 * Equality comparer for items without a deletion flag, matching on Name, Description and WebSite
 * with case-sensitive String.Compare and hashing those same three fields;
 * TransportContract_Data_Comparer builds on it.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares IStandardNoneIsDeletedItems by all fields in this instance
    /// </summary>
    public class StandardNoneIsDeleted_Data_Comparer : IEqualityComparer<Config.Interfaces.IStandardNoneIsDeletedItem>
    {
        /// <summary>
        /// The reference check returns true for the same object and for two nulls; after it, a
        /// single null makes the pair unequal.
        /// </summary>
        public virtual bool Equals(Config.Interfaces.IStandardNoneIsDeletedItem x, Config.Interfaces.IStandardNoneIsDeletedItem y)
        {
            // Check for reference equality (or both null)
            if (ReferenceEquals(x, y)) { return true; }

            // Make sure neither is null
            if (x == null || y == null) { return false; }

            // Compare string fields
            if (String.Compare(x.Name, y.Name) != 0) { return false; }
            if (String.Compare(x.Description, y.Description) != 0) { return false; }
            if (String.Compare(x.WebSite, y.WebSite) != 0) { return false; }

            // Match!
            return true;
        }

        public virtual int GetHashCode(Config.Interfaces.IStandardNoneIsDeletedItem obj)
        {
            if (obj != null)
            {
                unchecked
                {
                    // Starts from a fixed seed, then for each field multiplies by 16777619 and
                    // XORs in its hash; nulls use -1, -2 and -3 so a missing name and a missing
                    // description add different values.
                    return ((((((int)2166136261 * 16777619) 
                        ^ (obj.Name != null ? obj.Name.GetHashCode() : -1)) * 16777619)
                        ^ (obj.Description != null ? obj.Description.GetHashCode() : -2)) * 16777619)
                        ^ (obj.WebSite != null ? obj.WebSite.GetHashCode() : -3);
                }
            }
            else
            {
                return 0;
            }
        }
    }
}
