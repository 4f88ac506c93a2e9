using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares EndPoints by the properties that identify them in the database: name and URI
    /// (ignoring case), direction, end point type and log agent.
    /// </summary>
    public class EndPoint_Unique_Comparer : IEqualityComparer<EndPoint>
    {
        public bool Equals(EndPoint x, EndPoint y)
        {
            if (ReferenceEquals(x, y)) { return true; }
            if (x == null || y == null) { return false; }

            return string.Compare(x.Name, y.Name, ignoreCase: true) == 0
                && string.Compare(x.URI, y.URI, ignoreCase: true) == 0
                && x.DirectionId == y.DirectionId
                && x.EndPointType?.EndPointTypeId == y.EndPointType?.EndPointTypeId
                && x.LogAgent?.LogAgentId == y.LogAgent?.LogAgentId;
        }

        public int GetHashCode(EndPoint obj)
        {
            if (obj == null) { return 0; }
            unchecked
            {
                // Lowercased to match the case-insensitive Equals.
                return ((((int)2166136261 * 16777619) ^ (obj.Name != null ? obj.Name.ToLower().GetHashCode() : -1)) * 16777619)
                    ^ (obj.URI != null ? obj.URI.ToLower().GetHashCode() : -2) ^ obj.DirectionId.GetHashCode();
            }
        }
    }
}
