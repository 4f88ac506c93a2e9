using System.IO;
using System.Text;

namespace VALRITO.Libraries.Common.Generic
{
    public static class Strings
    {
        /// <summary>
        /// True when both strings are equal, ordinally and by default case-sensitive. Two nulls are
        /// equal; null and "" are not.
        /// </summary>
        public static bool Compare(this string value, string other, bool ignoreCase = false)
        {
            return string.Compare(value, other, ignoreCase ? System.StringComparison.OrdinalIgnoreCase : System.StringComparison.Ordinal) == 0;
        }

        /// <summary>
        /// The UTF-8 bytes of the string.
        /// </summary>
        public static byte[] GetBytes(string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// A stream holding the UTF-8 text, positioned at its start. The caller disposes it.
        /// </summary>
        public static MemoryStream GenerateStreamFromString(this string value)
        {
            return new MemoryStream(GetBytes(value ?? string.Empty));
        }
    }
}
