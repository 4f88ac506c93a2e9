/*
 * Equality comparer that treats two custom values as equal when their data matches, ignoring the
 * id. Value, description, web site and the active and deleted flags are always compared. The
 * file's content type and bytes are compared only when the comparer was built with includeFile
 * true. The hash uses only Value and Description, so values that Equals accepts get the same hash.
 */
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares CustomValues by their data, case-sensitively; the id is not compared.
    /// </summary>
    public class CustomValue_Data_Comparer : IEqualityComparer<CustomValue>
    {
        /// <summary>
        /// When true, the attached file (content type and bytes) is compared too.
        /// </summary>
        private readonly bool _includeFile;

        public CustomValue_Data_Comparer(bool includeFile)
        {
            _includeFile = includeFile;
        }

        public bool Equals(CustomValue x, CustomValue y)
        {
            // Same reference, or both null, counts as equal.
            if (ReferenceEquals(x, y)) { return true; }
            if (x == null || y == null) { return false; }

            // string.Compare treats two nulls as equal and a null as different from any string,
            // including an empty one.
            if (string.Compare(x.Value, y.Value) != 0) { return false; }
            if (string.Compare(x.Description, y.Description) != 0) { return false; }
            if (string.Compare(x.WebSite, y.WebSite) != 0) { return false; }
            if (x.IsActive != y.IsActive || x.IsDeleted != y.IsDeleted) { return false; }

            if (_includeFile)
            {
                if (string.Compare(x.ContentType, y.ContentType) != 0) { return false; }
                // Two null files pass through the reference check; a single null, or bytes that
                // differ in length or content, fail.
                if (x.File != y.File && (x.File == null || y.File == null || !x.File.SequenceEqual(y.File))) { return false; }
            }

            return true;
        }

        public int GetHashCode(CustomValue obj)
        {
            if (obj == null) { return 0; }
            unchecked
            {
                // FNV-style mix: the FNV offset basis is multiplied by the FNV prime, then Value's
                // hash is xored in, multiplied again, and Description's hash is xored in. Distinct
                // fallbacks -1 and -2 keep a missing Value apart from a missing Description.
                return ((((int)2166136261 * 16777619) ^ (obj.Value != null ? obj.Value.GetHashCode() : -1)) * 16777619)
                    ^ (obj.Description != null ? obj.Description.GetHashCode() : -2);
            }
        }
    }
}
