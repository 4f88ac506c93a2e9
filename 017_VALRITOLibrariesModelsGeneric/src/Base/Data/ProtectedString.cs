/*
 * String wrapper that can also carry a user name, a protected flag and an encrypted form of its
 * value. Implicit conversions let it stand in for string in both directions, mapping null to null
 * rather than to an empty wrapper. In JSON only Value is written, plus Username when it is not
 * null.
 */
using VALRITO.Libraries.Models.Generic.Base.Abstract;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace VALRITO.Libraries.Models.Generic.Base.Data
{
    [Serializable]
    public sealed class ProtectedString : BaseProtectedString
    {
        public ProtectedString()
        {
            _value = null;
        }

        public ProtectedString(string value)
        {
            _value = value;
        }

        public ProtectedString(string value, string username, bool wasProtected, string encryptedValue)
        {
            _value = value;
            Username = username;
            WasProtected = wasProtected;
            EncryptedValue = encryptedValue;
        }

        /// <summary>
        /// Leaves every member at its default, so _value, Username and EncryptedValue are null.
        /// </summary>
        public ProtectedString(SerializationInfo info, StreamingContext context)
        { }

        public string Value
        {
            get => _value;
            // Assigning a new value clears EncryptedValue, so the encrypted form can no longer
            // disagree with the plain value.
            set
            {
                _value = value;
                EncryptedValue = null;
            }
        }

        [JsonIgnore]
        public string ReplacementValue { get; set; }

        /// <summary>
        /// Only the four-argument constructor sets this; the other constructors leave it null.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Username { get; }

        [JsonIgnore]
        public bool WasProtected { get; }

        [JsonIgnore]
        public string EncryptedValue { get; private set; }

        public static implicit operator ProtectedString(string value) => value == null ? null : new ProtectedString(value);

        public static implicit operator string(ProtectedString value) => value?._value;

        public override string ToString() => _value;
    }
}
