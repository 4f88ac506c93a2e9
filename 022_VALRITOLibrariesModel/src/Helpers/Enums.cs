/*
 * Extension that returns the first attribute of type T on an enum value's declared field, or null
 * when none is applied.
 */
using System;

namespace VALRITO.Libraries.Model.Helpers
{
    internal static class Enums
    {
        internal static T GetAttributeOfType<T>(this Enum enumVal, bool inherit = false) where T: Attribute
        {
            var attributes = enumVal.GetType().GetMember(enumVal.ToString())[0].GetCustomAttributes(typeof(T), inherit);
            return (attributes.Length > 0) ? (T)attributes[0] : null;
        }
    }
}
