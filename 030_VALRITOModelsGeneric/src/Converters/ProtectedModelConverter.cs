/*
 * Encrypts and decrypts strings with the Windows data protection API in CurrentUser scope, so only
 * the same Windows user account can unprotect what it protected. ProtectedHelper does the base64
 * and UTF-8 framing in both directions and is shared with ProtectedStringConverter.
 * ProtectedModelConverter is a read-only JSON converter that turns a protected string token into
 * plain text. It can also record each value it decrypts into a caller's dictionary.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft.Json;
using VALRITO.Libraries.Models.Generic.Base.Data;
using VALRITO.Models.Generic.Base.Data;

namespace VALRITO.Models.Generic.Converters
{
    static class ProtectedHelper
    {
        /// <summary>
        /// Protect and Unprotect must pass the same entropy, or decryption fails. A new array is
        /// built on every get, so no caller can alter it for others.
        /// </summary>
        internal static byte[] Entropy
        {
            get
            {

                return new byte[]
                {
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                };
            }
        }

        /// <summary>
        /// Decodes base64, unprotects, then decodes UTF-8. A malformed base64 string, a null input
        /// or a decryption failure yields null instead of an exception.
        /// </summary>
        internal static string? Unprotect(string protectedValue)
        {
            try
            {
                var unprotectedValue = ProtectedData.Unprotect(
                    Convert.FromBase64String(protectedValue),
                    Entropy,
                    DataProtectionScope.CurrentUser);

                return System.Text.Encoding.UTF8.GetString(unprotectedValue);
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException || ex is ArgumentNullException)
            {
            }

            return null;
        }

        /// <summary>
        /// Inverse of Unprotect: encrypts the UTF-8 bytes of value.ToString() and returns them as
        /// base64.
        /// </summary>
        internal static string Protect(ProtectedString value)
        {
            var protectedValue = ProtectedData.Protect(
                Encoding.UTF8.GetBytes(value.ToString()),
                Entropy,
                DataProtectionScope.CurrentUser);

            return Convert.ToBase64String(protectedValue);

        }
    }

    public class ProtectedModelConverter : JsonConverter<string>
    {
        private Dictionary<string, ProtectedString> _replacementValues;

        public ProtectedModelConverter()
        {
        }

        public ProtectedModelConverter(Dictionary<string, ProtectedString> replacementValues)
        {
            _replacementValues = replacementValues;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        /// <summary>
        /// With CanWrite false, the serializer writes these strings its normal way and does not
        /// route them to WriteJson.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }


        public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
        {

            string unprotected = ProtectedHelper.Unprotect((string)reader.Value);


            // If we have a replacement value store, put value on it so it can be set after serialization.
            if (_replacementValues != null)
            {
                // The key is the last segment of the JSON path: "settings.Password" gives
                // "Password", and a path with no dot is used whole.
                string key = reader.Path.Substring(reader.Path.LastIndexOf('.') + 1);

                // The first value read for a key wins. A later property with the same last
                // segment, even in another object, is not recorded.
                if (!_replacementValues.ContainsKey(key)) {

                    string username = WindowsIdentity.GetCurrent().Name;

                    _replacementValues.Add(key, new ProtectedString(unprotected, username, true, (string)reader.Value));
                }

            } // END if (_replacementValues != null)

            return unprotected;
        } // END ReadJson(

        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        } // END WriteJson
    }
}
