using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares TransportContract objects by all fields therein; does not compare the ID.
    /// </summary>
    public class TransportContract_Data_Comparer : StandardNoneIsDeleted_Data_Comparer, IEqualityComparer<Config.TransportContract>
    {
        /// <summary>
        /// Default comparer doesn't compare the unqiue id
        /// </summary>
        public TransportContract_Data_Comparer() : base() { }

        /// <summary>
        /// Overridden to compare everything but the primary key in this class
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(Config.TransportContract x, Config.TransportContract y)
        {
            // Compare with the base class
            if (!base.Equals(x, y))
            {
                // The base check covers only Name, Description and WebSite; ID is never compared.
                Trace.WriteLine("TransportContract - mismatch on Base");
                return false;
            }

            var comparer = new Config.Comparers.Standard_UniqueName_Comparer();
            // Endpoints need their unique-key comparer rather than a name match.
            var endpointsComparer = new EndPoint_Unique_Comparer(); // We need to check more than just name

            // MessageTypes
            var messageTypesIn = x.MessageTypes.Except(y.MessageTypes, comparer);
            var messageTypesOut = y.MessageTypes.Except(x.MessageTypes, comparer);
            // Both directions are checked so items only in y are not missed; duplicates collapse
            // under Except.
            if (messageTypesIn.Count() > 0 || messageTypesOut.Count() > 0)
            {
                Trace.WriteLine("TransportContract - mismatch on Message Types");
                return false;
            }

            // EndPoints
            var endPointsIn = x.EndPoints.Except(y.EndPoints, endpointsComparer);
            var endPointsOut = y.EndPoints.Except(x.EndPoints, endpointsComparer);
            if (endPointsIn.Count() > 0 || endPointsOut.Count() > 0)
            {
                Trace.WriteLine("TransportContract - mismatch on End Points");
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
        public int GetHashCode(Config.TransportContract obj)
        {
            if (obj != null)
            {
                // Starting with the repo item
                int hash = base.GetHashCode(obj);

                // Hash through the Message Types lost
                Standard_UniqueName_Comparer comparerMt = new Standard_UniqueName_Comparer();
                int mtHash = 0;
                foreach (var itemHash in obj.MessageTypes.Select(item => comparerMt.GetHashCode(item)).Distinct())
                {
                    // Hash folding here ignores order and duplicates, matching the set-based Equals.
                    mtHash ^= itemHash;
                }
                hash = (hash * 16777619) ^ mtHash;

                // Hash through the End Points list
                EndPoint_Unique_Comparer comparerEp = new EndPoint_Unique_Comparer();
                int epHash = 0;
                foreach (var itemHash in obj.EndPoints.Select(item => comparerEp.GetHashCode(item)).Distinct())
                {
                    epHash ^= itemHash;
                }
                hash = (hash * 16777619) ^ epHash;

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
