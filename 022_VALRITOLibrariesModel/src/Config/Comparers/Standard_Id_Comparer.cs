using System;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares IConfigItem objects by their IDs; for remaining field and data integrity comparisons.
    /// </summary>
    public class Standard_Id_Comparer : IEqualityComparer<Config.Interfaces.IConfigItem>
    {
        public virtual bool Equals(Config.Interfaces.IConfigItem x, Config.Interfaces.IConfigItem y)
        {
            // Check for reference equality (or both nullity)
            if (ReferenceEquals(x, y)) { return true; }
            // From here both items are non-null, so GetItemId can be called.
            if (x == null || y == null) { return false; }

            // Compare just the ID, as given, and since it's Nullable just compare the values
            return x.GetItemId() == y.GetItemId();
        }

        public virtual int GetHashCode(Config.Interfaces.IConfigItem obj)
        {
            if (obj == null) { return 0; }
            if (obj.GetItemId() == null) { return -1; }
            // A null ID hashes to -1, distinct from the 0 used for a null item.
            return obj.GetItemId().GetHashCode();
        }
    }
}
