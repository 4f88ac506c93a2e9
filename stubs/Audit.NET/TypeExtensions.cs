// Stand-in for Audit.NET's Audit.Core.Extensions type helpers (the Audit.NET package is not served); written from
// VALRITO.Libraries.DAL's DynamicDataAccess, which names audited item types with it.
using System;
using System.Linq;

namespace Audit.Core.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>The type's full name with generic arguments written out, e.g. <c>System.Collections.Generic.List&lt;Foo.Bar&gt;</c>.</summary>
        public static string GetFullTypeName(this Type type)
        {
            if (!type.IsGenericType)
                return type.FullName ?? type.Name;
            string name = type.GetGenericTypeDefinition().FullName;
            name = name.Substring(0, name.IndexOf('`'));
            return $"{name}<{string.Join(", ", type.GetGenericArguments().Select(GetFullTypeName))}>";
        }
    }
}
