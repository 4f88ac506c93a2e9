using System.Collections.Generic;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares Resource objects based on the properties in the database that are an unique index.
    /// </summary>
    public class Resource_Unique_Comparer : IEqualityComparer<IResource>
    {
        /// <summary>
        /// Overridden to just compare the values necessary
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(IResource x, IResource y)
        {
            // Early outs
            if (ReferenceEquals(x, y)) { return true; }
            // Equality follows the database unique index: monitor agent, category, application and
            // case-insensitive name.
            if (x == null || y == null) { return false; }

            // The db index requires unique values for these properties
            if (x.MonitorAgent != y.MonitorAgent && x.MonitorAgent.MonitorAgentId != y.MonitorAgent.MonitorAgentId) { return false; }

            // Compare Categories
            if (x.Category == null && y.Category != null || x.Category != null && y.Category == null) { return false; }
            // Null checks come first so the ID comparison only runs when both sides are non-null
            // or are the same reference.
            if (x.Category != y.Category && x.Category.CategoryId != y.Category.CategoryId) { return false; }

            // Compare Applications
            if (x.Application == null && y.Application != null || x.Application != null && y.Application == null) { return false; }
            if (x.Application != y.Application && x.Application.ApplicationId != y.Application.ApplicationId) { return false; }

            // Name check case-insensitively
            return string.Compare(x.Name, y.Name, ignoreCase: true) == 0;
        }

        /// <summary>
        /// Overridden for a quick hash that covers the equality members above
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(IResource obj)
        {
            if (obj != null)
            {
                unchecked
                {
                    // The hash starts from the FNV offset basis 2166136261 cast to int and
                    // lowercases the name to match the case-insensitive Equals; it reads Name and
                    // MonitorAgent without null checks, so both must be set.
                    return ((((((((int)2166136261 * 16777619) ^ obj.Name.ToLower().GetHashCode()) * 16777619) 
                        ^ obj.MonitorAgent.MonitorAgentId.GetHashCode()) * 16777619)
                        ^ (obj.Category != null ? obj.Category.CategoryId.GetHashCode() : -2))
                        * 16777619)
                        ^ (obj.Application != null ? obj.Application.ApplicationId.GetHashCode() : -3);
                }
            }
            else
            {
                return 0;
            }
        }
    }
}
