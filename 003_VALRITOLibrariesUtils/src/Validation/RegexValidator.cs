using System.Text.RegularExpressions;

namespace VALRITO.Libraries.Utils.Validation
{
    public static class RegexValidator
    {
        /// <summary>
        /// Check if the Regex pattern is valid
        /// </summary>
        /// <param name="pattern"> The pattern </param>
        /// <returns> True if a valid pattern </returns>
        public static bool IsValidRegex(string pattern)
        {
            // Null or empty counts as invalid, even though an empty pattern would parse.
            if (string.IsNullOrEmpty(pattern))
            {
                return false;
            }
            try
            {
                // Matching against an empty string only forces the pattern to be parsed. Bad
                // syntax throws ArgumentException.
                Regex.Match(string.Empty, pattern);
            }
            catch (System.ArgumentException)
            {
                return false;
            }
            return true;
        }
    }
}
