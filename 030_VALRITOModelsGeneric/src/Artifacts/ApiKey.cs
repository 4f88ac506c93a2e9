/*
 * Wraps a string in the inherited _value field, with implicit conversions to and from string that
 * map null to null. GenerateNew replaces the value with a GUID string, and
 * GetServiceBusRelayAuthenticationValue reads one entry from a semicolon-separated key=value
 * value.
 */
using System;
using Newtonsoft.Json;
using VALRITO.Models.Generic.Base.Abstract;

namespace VALRITO.Models.Generic.Artifacts
{
    [Serializable]
    public sealed class ApiKey : BaseString
    {
        #region Constructors

        public ApiKey()
        {
            this._value = null;
        }
        public ApiKey(string apiKey)
        {
            this._value = apiKey;
        }
        public static implicit operator ApiKey(string apiKey)
        {
            if (apiKey == null)
            {
                return null;
            }
            else
            {
                return new ApiKey(apiKey);
            }
        }
        public static implicit operator string(ApiKey apiKey)
        {
            if (ReferenceEquals(apiKey, null))
            {
                return null;
            }
            return apiKey._value;
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return this._value;
        }
        public void GenerateNew()
        {
            this._value = Guid.NewGuid().ToString();
        }
        public string GetServiceBusRelayAuthenticationValue(string key)
        {
            if (!String.IsNullOrWhiteSpace(this._value))
            {
                foreach (string split in this._value.Split(';'))
                {
                    // The name match ignores case and the first match wins. The split limit of 2
                    // keeps any later '=' signs, so "A=1;B=x=y" with key "b" gives "x=y".
                    if (split.ToLower().StartsWith(key.ToLower() + "="))
                    {
                        return split.Split(new char[] { '=' }, 2)[1];
                    }
                }
            }
            // A blank value or no match gives an empty string, not null.
            return String.Empty;
        }

        #endregion
    }
}
