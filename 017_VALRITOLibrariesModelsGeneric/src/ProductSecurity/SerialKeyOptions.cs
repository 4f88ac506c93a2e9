/*
 * Wraps a serial key option string that is either null or exactly two characters long. The string
 * converts to and from SerialKeyOptions implicitly, and the wrapped value is kept in _value, which
 * comes from BaseString.
 */
using VALRITO.Libraries.Models.Generic.Base.Abstract;
using System;

namespace VALRITO.Libraries.Models.Generic.ProductSecurity
{
    [Serializable]
    public sealed class SerialKeyOptions : BaseString
    {
        public SerialKeyOptions()
        {
            _value = null;
        }

        public SerialKeyOptions(string option)
        {
            // Only the length is checked; the characters themselves are not. A null option is
            // allowed and gives an instance holding null.
            if (option != null && option.Length != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(option), "Option must be null or have the length of two ASCII characters");
            }

            _value = option;
        }

        /// <summary>
        /// A null string becomes a null reference here, not an instance holding null as the
        /// constructor would make. Any other string goes through the length check and can throw.
        /// </summary>
        public static implicit operator SerialKeyOptions(string option)
        {
            if (option == null)
            {
                return null;
            }

            return new SerialKeyOptions(option);
        }

        /// <summary>
        /// Returns the wrapped string. This is null for an instance made by the parameterless
        /// constructor or built from null.
        /// </summary>
        public static implicit operator string(SerialKeyOptions option)
        {
            return option._value;
        }

        public override string ToString()
        {
            return this._value;
        }

    }
}
