using System;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares objects by name and ignores case when checking object null.
    /// </summary>
    public class TransportContract_Name_Comparer : IEqualityComparer<Config.TransportContract>
    {
        /// <summary>
        /// Compare
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(Config.TransportContract x, Config.TransportContract y)
        {
            // Check for reference equality and then null
            if (ReferenceEquals(x, y)) { return true; }
            if (x == null || y == null) { return false; }
            // Name match ignores case; two contracts with null names are equal.
            return string.Compare(x.Name, y.Name, ignoreCase: true) == 0;
        }

        public int GetHashCode(Config.TransportContract obj)
        {
            if (obj == null) { return 0; }
            if (obj.Name == null) { return -1; }
            // Lowercasing keeps the hash consistent with the case-insensitive Equals, so "Abc" and
            // "ABC" land in the same bucket.
            return obj.Name.ToLower().GetHashCode();
        }
    }
}
