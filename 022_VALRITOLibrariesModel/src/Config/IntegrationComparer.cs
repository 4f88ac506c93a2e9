/*
 * Integrations are equal by IntegrationId after a reference check. GetHashCode expects a non-null
 * argument and hashes a null id to zero, which matches Equals treating id-less items as equal.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config
{
    public class IntegrationComparer : IEqualityComparer<Integration>
    {
        public bool Equals(Integration x, Integration y)
        {
            if (ReferenceEquals(x, y)) return true;

            return x != null && y != null && (x.IntegrationId == y.IntegrationId);
        }

        public int GetHashCode(Integration obj)
        {
            return obj.IntegrationId.GetHashCode();
        }
    }
}
