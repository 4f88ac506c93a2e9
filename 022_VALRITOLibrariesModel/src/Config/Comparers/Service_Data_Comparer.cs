using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares Service objects by all fields therein; does not compare the ID.
    /// </summary>
    public class Service_Data_Comparer : Repository_Data_Comparer, IEqualityComparer<Config.Service>
    {
        /// <summary>
        /// Default comparer doesn't compare the unqiue id
        /// </summary>
        public Service_Data_Comparer(bool includeArtifactRenaming) : base(includeArtifactRenaming) { }

        /// <summary>
        /// Compare with base and then service-specific like transport contracts
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(Config.Service x, Config.Service y)
        {
            // Equality is layered: the repository-item checks (name, description, website, flags,
            // custom fields and metadata) must match before any service-specific collection is
            // examined.
            if (!base.Equals(x, y))
            {
                Trace.WriteLine("Service - mismatch on Base");
                return false;
            }

            // Systems and service relations match by name alone, case-insensitively, so a renamed
            // item counts as different but a recased one does not.
            var comparer = new Config.Comparers.Standard_UniqueName_Comparer();
            // Contracts use the data comparer, so two services sharing contract names still differ
            // if a contract's fields, message types or endpoints differ.
            var contractsComparer = new TransportContract_Data_Comparer(); // We need to check more than just name

            // Systems
            if (!comparer.Equals(x.System, y.System))
            {
                // Unlike the other mismatches this return writes no trace line.
                return false;
            }

            // TransportContracts
            var transportContractNamesIn = x.TransportContracts.Except(y.TransportContracts, contractsComparer);
            // Except runs both ways because a one-way difference misses items present only in y;
            // it also drops duplicates, so lists of different length but the same distinct items
            // still compare equal.
            var transportContractNamesOut = y.TransportContracts.Except(x.TransportContracts, contractsComparer);
            // Any() would stop at the first difference; Count() walks the whole difference each
            // time.
            if (transportContractNamesIn.Count() > 0 || transportContractNamesOut.Count() > 0)
            {
                Trace.WriteLine("Service - mismatch on Transport Contracts");
                return false;
            }

            // Service Relations
            var serviceRelationsInIn = x.ServiceRelationsInbound.Except(y.ServiceRelationsInbound, comparer);
            var serviceRelationsInOut = y.ServiceRelationsInbound.Except(x.ServiceRelationsInbound, comparer);
            if (serviceRelationsInIn.Count() > 0 || serviceRelationsInOut.Count() > 0)
            {
                Trace.WriteLine("Service - mismatch on ServiceRelationsInbound");
                return false;
            }
            var serviceRelationsOutIn = x.ServiceRelationsOutbound.Except(y.ServiceRelationsOutbound, comparer);
            var serviceRelationsOutOut = y.ServiceRelationsOutbound.Except(x.ServiceRelationsOutbound, comparer);
            if (serviceRelationsOutIn.Count() > 0 || serviceRelationsOutOut.Count() > 0)
            {
                Trace.WriteLine("Service - mismatch on ServiceRelationsOutbound");
                return false;
            }

            // Both
            return true;
        }

        /// <summary>
        /// Determines the hashcode
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(Config.Service obj)
        {
            if (obj != null)
            {
                // Starting with the repo item
                int hash = base.GetHashCode(obj);

                // Hash through the Transport Contract list
                StandardNoneIsDeleted_UniqueName_Comparer comparer = new StandardNoneIsDeleted_UniqueName_Comparer();
                hash *= 16777619;
                foreach (var itemHash in obj.TransportContracts.Select(item => comparer.GetHashCode(item)).Distinct())
                {
                    // Contracts are hashed by name only, a coarser key than the data comparer used
                    // in Equals; equal services still get equal hashes because equal contracts
                    // share a name. Like Equals, the fold ignores list order and duplicates.
                    hash ^= itemHash;
                }

                // Service relations
                Standard_UniqueName_Comparer comparerSrInSrOut = new Standard_UniqueName_Comparer();
                hash *= 16777619;
                foreach (var itemHash in obj.ServiceRelationsInbound.Select(item => comparerSrInSrOut.GetHashCode(item)).Distinct())
                {
                    // Inbound and outbound relations feed the same running hash, each list folded
                    // without regard to order or duplicates.
                    hash ^= itemHash;
                }
                hash *= 16777619;
                foreach (var itemHash in obj.ServiceRelationsOutbound.Select(item => comparerSrInSrOut.GetHashCode(item)).Distinct())
                {
                    hash ^= itemHash;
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
