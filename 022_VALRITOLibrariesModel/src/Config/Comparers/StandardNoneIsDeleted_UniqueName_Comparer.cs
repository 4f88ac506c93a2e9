using System;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares objects by name and ignores case when checking object null.
    /// </summary>
    public class StandardNoneIsDeleted_UniqueName_Comparer : IEqualityComparer<Config.Interfaces.IStandardNoneIsDeletedItem>
    {
        public virtual bool Equals(Config.Interfaces.IStandardNoneIsDeletedItem x, Config.Interfaces.IStandardNoneIsDeletedItem y)
        {
            // Check for reference equality and then null
            if (ReferenceEquals(x, y)) { return true; }
            if (x == null || y == null) { return false; }
            // Case-insensitive name match; two null names are equal.
            return string.Compare(x.Name, y.Name, ignoreCase: true) == 0;
        }

        public virtual int GetHashCode(Config.Interfaces.IStandardNoneIsDeletedItem obj)
        {
            if (obj == null) { return 0; }
            if (obj.Name == null) { return -1; }
            // Lowercasing matches the case-insensitive Equals.
            return obj.Name.ToLower().GetHashCode();
        }
    }
}
