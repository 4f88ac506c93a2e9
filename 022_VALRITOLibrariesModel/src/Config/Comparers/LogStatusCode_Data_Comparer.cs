/*
 * Equality comparer for log status codes that compares status, description, URL, type, owning
 * agent id and the active and deleted flags, ignoring the code's own id. The hash uses LogStatus
 * and Description, both compared in Equals.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares the stored data of two LogStatusCodes; the id is not compared.
    /// </summary>
    public class LogStatusCode_Data_Comparer : IEqualityComparer<LogStatusCode>
    {
        public bool Equals(LogStatusCode x, LogStatusCode y)
        {
            if (ReferenceEquals(x, y)) { return true; }
            if (x == null || y == null) { return false; }

            return x.LogStatus == y.LogStatus
                && string.Compare(x.Description, y.Description) == 0
                && string.Compare(x.URL, y.URL) == 0
                && x.LogStatusCodeType == y.LogStatusCodeType
                && x.LogAgent?.LogAgentId == y.LogAgent?.LogAgentId
                && x.IsActive == y.IsActive
                && x.IsDeleted == y.IsDeleted;
        }

        public int GetHashCode(LogStatusCode obj)
        {
            if (obj == null) { return 0; }
            unchecked
            {
                // A null Description contributes -1; arithmetic wraps without throwing.
                return (((int)2166136261 * 16777619) ^ obj.LogStatus) * 16777619
                    ^ (obj.Description != null ? obj.Description.GetHashCode() : -1);
            }
        }
    }
}
