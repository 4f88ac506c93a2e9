/*
 * Compares contracts in layers: the Repository_Data_Comparer base check first, then System and
 * Service by unique name, then TransportContract by its data comparer. The first mismatch ends the
 * comparison. The hash starts from the base hash and mixes in System and Service only.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    public class Contract_Data_Comparer : Repository_Data_Comparer, IEqualityComparer<Contract>
    {
        /// <summary>
        /// The flag is only passed on to the base comparer.
        /// </summary>
        public Contract_Data_Comparer(bool includeArtifactRenaming) : base(includeArtifactRenaming)
        { }

        public bool Equals(Contract x, Contract y)
        {
            if (!base.Equals(x, y))
            {
                Trace.WriteLine("Contract - mismatch on Base");
                return false;
            }

            // Two null contracts count as equal. Every member read below needs both x and y to be
            // non-null.
            if (x == null && y == null)
            {
                return true;
            }

            var _standardComparer = new Standard_UniqueName_Comparer();
            if (!_standardComparer.Equals(x.System, y.System))
            {
                return false;
            }

            if (!_standardComparer.Equals(x.Service, y.Service))
            {
                return false;
            }

            {
                var transportContractComparer = new TransportContract_Data_Comparer();
                if (!transportContractComparer.Equals(x.TransportContract, y.TransportContract))
                {
                    Trace.WriteLine("Contract - mismatch on Transport Contract");
                    return false;
                }
            }

            return true;
        }

        public int GetHashCode(Contract obj)
        {
            if (obj == null)
            {
                return 0;
            }

            var _standardComparer = new Standard_UniqueName_Comparer();
            // TransportContract is compared in Equals but is not hashed. Contracts that differ
            // only in their transport contract therefore share a hash code.
            int _hashCode = base.GetHashCode(obj);
            _hashCode = (_hashCode * 16777619) ^ (_standardComparer.GetHashCode(obj.System));
            _hashCode = (_hashCode * 16777619) ^ (_standardComparer.GetHashCode(obj.Service));
            return _hashCode;
        }
    }
}
