/*
 * Converts between IntegrationManagerLight values and two-character serial key options. Each value
 * is written in base 61 with the characters in _indexList: the first character is the high digit
 * and the second is the low digit. ToSerialKeyOptions encodes a value and ToEnum decodes it again.
 * None and null map to each other.
 */
namespace VALRITO.Libraries.Models.Generic.ProductSecurity.IntegrationManager
{
    public static class IntegrationManagerLightExtractor
    {
        /// <summary>
        /// The position of a character in this string is its digit value. The string holds 26 + 26
        /// + 9 = 61 characters, which matches _indexListLength.
        /// </summary>
        private static readonly string _indexList = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ123456789";
        private static readonly int _indexListLength = 61;

        public static IntegrationManagerLight ToEnum(SerialKeyOptions option)
        {
            // Decoding is value = digit(first) × 61 + digit(second). For example, "be" gives 1 ×
            // 61 + 4 = 65.
            return option != null ? (IntegrationManagerLight)(GetValue(((string)option)[0])* _indexListLength + GetValue(((string)option)[1])) : IntegrationManagerLight.None;
        }

        public static SerialKeyOptions ToSerialKeyOptions(IntegrationManagerLight option)
        {
            return option == IntegrationManagerLight.None ? null : new SerialKeyOptions(GetOption1(option));
        }

        private static string GetOption1(IntegrationManagerLight option)
        {
            if (option == IntegrationManagerLight.None)
            {
                return null;
            }

            var numberValue = (int)option;
            var character1 = 'a';
            // Values below 61 keep 'a', the zero digit, as the first character. So 4 encodes as
            // "ae" and 65 encodes as "be".
            if  (numberValue >= _indexListLength)
            {
                int characterEnum1 = (numberValue - numberValue % _indexListLength) / _indexListLength;
                character1 = _indexList[characterEnum1];
            }

            int characterEnum2 = numberValue % _indexListLength;
            var character2 = _indexList[characterEnum2];
            return $"{character1}{character2}";
        }

        /// <summary>
        /// Searches the list linearly for the character. Any character not in the list counts as 0,
        /// the same as 'a'.
        /// </summary>
        private static int GetValue(char v)
        {
            for(int c=0; c < _indexList.Length; c++)
            {
                if (v == _indexList[c])
                {
                    return c;
                }
            }

            return 0;
        }
    }
}
