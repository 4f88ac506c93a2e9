/*
 * Holds one advertised beacon: its network endpoint, its payload string and the time it was last
 * advertised. Two beacons are equal when their endpoints are equal, and a separate comparer orders
 * endpoints.
 */
using System;
using System.Net;
namespace VALRITO.Libraries.Common.Network.AutoDiscovery
{
    public class BeaconLocation
    {
        public BeaconLocation(IPEndPoint address, string data, DateTime lastAdvertised)
        {
            Address = address;
            Data = data;
            LastAdvertised = lastAdvertised;
        }

        public IPEndPoint Address { get; private set; }

        public string Data { get; private set; }

        public DateTime LastAdvertised { get; private set; }

        public override string ToString()
        {
            return Data;
        }

        /// <summary>
        /// Only Address decides equality, so Data and LastAdvertised are ignored. A fresher
        /// advertisement from the same endpoint therefore equals the older one.
        /// </summary>
        protected bool Equals(BeaconLocation other)
        {
            return Equals(Address, other.Address);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((BeaconLocation)obj);
        }

        public override int GetHashCode()
        {
            // Hashes only Address, to stay consistent with Equals. A null Address hashes to 0.
            return Address?.GetHashCode() ?? 0;
        }
    }

    public class IPEndPointComparer : System.Collections.Generic.IComparer<IPEndPoint>
    {
        public static readonly IPEndPointComparer Instance = new IPEndPointComparer();

        public int Compare(IPEndPoint x, IPEndPoint y)
        {
            var comparison = string.Compare(x.Address.ToString(), y.Address.ToString(), StringComparison.Ordinal);
            if (comparison != 0)
            {
                return comparison;
            }

            // Equal addresses sort by port in descending order. For ports 80 and 443, Compare(80,
            // 443) returns 443 - 80 = 363, so 443 sorts first. Ports range from 0 to 65535, so the
            // subtraction cannot overflow.
            return y.Port - x.Port;
        }
    }
}
