using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares Stylesheet objects by all fields therein; does not compare the ID.
    /// </summary>
    public class Stylesheet_Data_Comparer : IEqualityComparer<Config.Stylesheet>
    {
        /// <summary>
        /// Overridden to compare everything but the primary key in this class
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(Config.Stylesheet x, Config.Stylesheet y)
        {
            // Check for reference equality (or both null)
            if (ReferenceEquals(x, y))
            {
                // Same instance or both null.
                return true;
            }

            // Make sure neither is null
            if (x == null || y == null)
            {
                return false;
            }

            // Compare string fields
            if (String.Compare(x.Name, y.Name) != 0) { return false; }
            if (String.Compare(x.Description, y.Description) != 0) { return false; }
            // String.Compare without options is culture-sensitive and case-sensitive, so "A" and
            // "a" differ here.
            if (String.Compare(x.Template, y.Template) != 0) { return false; }

            // Compare Boolean and Int fields
            if (x.TemplateType != y.TemplateType) { return false; }
            if (x.RenderAsHTML != y.RenderAsHTML) { return false; }

            // Match!
            return true;
        }

        /// <summary>
        /// Determines the hashcode
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(Config.Stylesheet obj)
        {
            if (obj != null)
            {
                unchecked
                {
                    return ((((((((obj.Name != null ? obj.Name.GetHashCode() : -1) * 16777619)
                        ^ (obj.Description != null ? obj.Description.GetHashCode() : -2)) * 16777619)
                        ^ (obj.Template != null ? obj.Template.GetHashCode() : -3)) * 16777619)
                        ^ obj.TemplateType.GetHashCode()) * 16777619)
                        ^ obj.RenderAsHTML.GetHashCode();
                }
            }
            else
            {
                return 0;
            }
        }
    }
}
