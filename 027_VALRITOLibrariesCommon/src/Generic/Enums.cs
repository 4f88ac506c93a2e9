using System;

namespace VALRITO.Libraries.Common.Generic
{
    public static class Enums
    {
        /// <summary>
        /// The first attribute of type T on the enum member, or null if it has none. A value that
        /// names no member, such as combined flags, throws.
        /// </summary>
        public static T GetAttributeOfType<T>(this Enum enumVal, bool inherit = false) where T : Attribute
        {
            var attributes = enumVal.GetType().GetMember(enumVal.ToString())[0].GetCustomAttributes(typeof(T), inherit);
            return attributes.Length > 0 ? (T)attributes[0] : null;
        }
    }
}
