using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares IRepositoryItems objects by all their fields in this instance; does not compare the unique ID.
    /// </summary>
    public class Repository_Data_Comparer : Standard_Data_Comparer, IEqualityComparer<Config.Interfaces.IRepositoryItem>
    {
        /// <summary>
        /// When false, ArtifactRenaming is ignored in both Equals and GetHashCode, keeping the two
        /// consistent.
        /// </summary>
        private readonly bool _includeArtifactRenaming;

        /// <summary>
        /// Default comparer doesn't compare the unqiue id
        /// </summary>
        public Repository_Data_Comparer(bool includeArtifactRenaming) : base() 
        {
            _includeArtifactRenaming = includeArtifactRenaming;
        }

        /// <summary>
        /// Compares two IRepositoryItems by common members
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(Config.Interfaces.IRepositoryItem x, Config.Interfaces.IRepositoryItem y)
        {
            // Check for reference equality and then check base
            if (x == null && y == null) { return true; }
            // A single null falls through to the base, which returns false for it.
            if (!base.Equals(x, y)) { return false; }

            // Common Properties
            if (_includeArtifactRenaming && 
                (string.Compare(x.ArtifactRenaming, y.ArtifactRenaming) != 0)) { return false; }

            // Custom Fields
            var comparerCustomFieldsIn = new Config.Comparers.CustomField_InItem_Comparer();
            // Custom fields are compared as sets with the in-item comparer; a null list equals
            // only another null list, and a null list never equals an empty one.
            if (!CompareCustomFieldsIn(x.CustomFields, y.CustomFields, comparerCustomFieldsIn)) { return false; }

            // Custom MetaData
            var comparerCustomMetaDataIn = new Config.Comparers.CustomMetaData_InItem_Comparer();
            // Custom metadata gets the same set comparison but, unlike custom fields, does not
            // contribute to the hash.
            if (!CompareCustomMetaDatasIn(x.CustomMetaDatas, y.CustomMetaDatas, comparerCustomMetaDataIn)) { return false; }

            // Everything matches
            return true;
        }

        /// <summary>
        /// The parameter names are swapped against the arguments passed; it does not matter because
        /// the comparison is symmetric.
        /// </summary>
        private static bool CompareCustomMetaDatasIn(List<CustomMetaData> yList, List<CustomMetaData> xList, CustomMetaData_InItem_Comparer comparer)
        {
            // Make sure there are metadata values, and they are the same count
            if (xList != null && yList != null)
            {
                var customMetaDatasIn = yList.Except(xList, comparer);
                var customMetaDatasOut = xList.Except(yList, comparer);
                // Either direction leaving items means the sets differ.
                if (customMetaDatasIn.Count() > 0 || customMetaDatasOut.Count() > 0) { return false; }
            }
            else
            {
                // Exactly one list is null here; that is a mismatch.
                if (yList == null && xList != null) { return false; }
                if (xList == null && yList != null) { return false; }
            }
            return true;
        }

        private static bool CompareCustomFieldsIn(List<CustomField> yList, List<CustomField> xList, CustomField_InItem_Comparer comparer)
        {
            // Make sure there are column values, and they are the same count
            if (xList != null && yList != null)
            {
                var customFieldsIn = yList.Except(xList, comparer);
                var customFieldsOut = xList.Except(yList, comparer);
                if (customFieldsIn.Count() > 0 || customFieldsOut.Count() > 0) { return false; }
            }
            else
            {
                if (yList == null && xList != null) { return false; }
                if (xList == null && yList != null) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Determines the hashcode
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(Config.Interfaces.IRepositoryItem obj)
        {
            if (obj != null)
            {
                // Starting with the StandardItem
                int hash = base.GetHashCode(obj);

                // Handle the artifact renaming when requested
                if (_includeArtifactRenaming)
                {
                    // -1 stands in for a null ArtifactRenaming so it hashes differently from most
                    // present values.
                    unchecked { hash = (hash * 16777619) ^ (obj.ArtifactRenaming != null ? obj.ArtifactRenaming.GetHashCode() : -1); }
                }

                // Hash through the custom fields list
                if (obj.CustomFields != null)
                {
                    var comparerCustomFieldsIn = new Config.Comparers.CustomField_InItem_Comparer();
                    int customFieldsHash = 0;
                    foreach (var cfvHash in obj.CustomFields.Select(cfv => comparerCustomFieldsIn.GetHashCode(cfv)).Distinct())
                    {
                        // The in-item comparer that Equals uses, folded without regard to order or
                        // duplicates, as Equals compares the lists as sets.
                        customFieldsHash ^= cfvHash;
                    }
                    unchecked { hash = (hash * 16777619) ^ customFieldsHash; }
                }

                // Return the hash
                return hash;
            }
            else
            {
                return 0;
            }
        }
    }
}
