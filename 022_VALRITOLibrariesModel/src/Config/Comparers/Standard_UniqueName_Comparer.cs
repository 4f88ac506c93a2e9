using System;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares objects by name and ignores case when checking object null.
    /// </summary>
    public class Standard_UniqueName_Comparer : IEqualityComparer<Config.Interfaces.IStandardItem>
    {
        public virtual bool Equals(Config.Interfaces.IStandardItem x, Config.Interfaces.IStandardItem y)
        {
            // Check for reference equality and then null
            if (ReferenceEquals(x, y)) { return true; }
            if (x == null || y == null) { return false; }
            // Names are equal ignoring case; both null counts as equal.
            return string.Compare(x.Name, y.Name, ignoreCase: true) == 0;
        }

        public virtual int GetHashCode(Config.Interfaces.IStandardItem obj)
        {
            if (obj == null) { return 0; }
            if (obj.Name == null) { return -1; }
            // Lowercasing keeps equal names, such as "Svc" and "SVC", on the same hash.
            return obj.Name.ToLower().GetHashCode();
        }
    }
}
