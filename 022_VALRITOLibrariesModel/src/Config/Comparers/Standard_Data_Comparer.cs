/*
 * Equality comparer for standard items matching on Name, Description and WebSite via
 * case-sensitive String.Compare plus the IsDeleted and IsActive flags; Repository_Data_Comparer
 * calls its Equals and GetHashCode first and then adds its own checks.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares IStandardItems by all fields in this instance
    /// </summary>
    public class Standard_Data_Comparer : IEqualityComparer<Config.Interfaces.IStandardItem>
    {
        public virtual bool Equals(Config.Interfaces.IStandardItem x, Config.Interfaces.IStandardItem y)
        {
            // Check for reference equality (or both null)
            if (ReferenceEquals(x, y)) { return true; }

            // Make sure neither is null
            if (x == null || y == null) { return false; }

            // Compare string fields
            if (String.Compare(x.Name, y.Name) != 0) { return false; }
            if (String.Compare(x.Description, y.Description) != 0) { return false; }
            if (String.Compare(x.WebSite, y.WebSite) != 0) { return false; }

            // Compare Boolean fields
            if (x.IsDeleted != y.IsDeleted) { return false; }
            // Unlike the comparer for items without a deletion flag, both flags count here, so a
            // deleted item is not equal to an otherwise identical live one.
            if (x.IsActive != y.IsActive) { return false; }

            // Match!
            return true;
        }

        public virtual int GetHashCode(Config.Interfaces.IStandardItem obj)
        {
            if (obj != null)
            {
                unchecked
                {
                    // Folds all five fields that Equals checks, in order: seed, multiply by
                    // 16777619, XOR; unchecked lets overflow wrap rather than throw, and null
                    // strings hash to -1, -2 or -3.
                    return ((((((((((int)2166136261 * 16777619) 
                        ^ (obj.Name != null ? obj.Name.GetHashCode() : -1)) * 16777619)
                        ^ (obj.Description != null ? obj.Description.GetHashCode() : -2)) * 16777619)
                        ^ (obj.WebSite != null ? obj.WebSite.GetHashCode() : -3)) * 16777619)
                        ^ obj.IsDeleted.GetHashCode()) * 16777619)
                        ^ obj.IsActive.GetHashCode();
                }
            }
            else
            {
                // A null item hashes to 0.
                return 0;
            }
        }
    }
}
