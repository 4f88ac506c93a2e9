/*
 * JSON converter for ProtectedString whose output format is chosen by
 * ProtectedStringConverterSettings. Protecting settings write an object with a protected
 * "Protected" value and optionally a "Username". Other object settings write the plain text under
 * "Value". AsString writes the plain text as a bare string, and Replace writes a generated
 * placeholder while storing the protected text under it in the IProtectedModel's ProtectedValues.
 * ReadJson accepts either the object form or a bare string, and a
 * ProtectedModelReplacementDictionary lets a bare placeholder be turned back into its
 * ProtectedString.
 */
using System;
using System.Collections.Generic; 
using System.Threading;
using System.Security.Principal;
using System.Security.Cryptography;

using Newtonsoft.Json;
using ProtectedString = VALRITO.Libraries.Models.Generic.Base.Data.ProtectedString;
using VALRITO.Models.Generic.Base.Data;

namespace VALRITO.Models.Generic.Converters
{
    public class ProtectedStringConverter : JsonConverter<ProtectedString>
    {
        const string PROPERTY_VALUE = "Value";
        const string PROPERTY_PROTECTED = "Protected";
        const string PROPERTY_USERNAME = "Username";
        const string HIDDEN_PROTECTED_VALUE_GALLEREL = "GALLEREL";

        /// <summary>
        /// Set only for Replace mode; WriteJson adds placeholder-to-protected-text pairs to its
        /// ProtectedValues.
        /// </summary>
        private readonly IProtectedModel _protectedModel;
        /// <summary>
        /// ReadJson consults this for bare strings, mapping a placeholder back to its stored
        /// ProtectedString.
        /// </summary>
        private readonly ProtectedModelReplacementDictionary? _replacementDictionary;
        private readonly ProtectedStringConverterSettings _settings;

        /// <summary>
        /// Per-instance placeholder counter. Starting at 0 makes the first id 1, and Interlocked
        /// keeps ids distinct when one converter writes on several threads.
        /// </summary>
        private long _counter = 0;

        private long GetNext()
        {
            long id = Interlocked.Increment(ref _counter);
            return id;
        }

        /// <summary>
        /// Leaves _settings at the enum's default value, with no model or dictionary attached.
        /// </summary>
        public ProtectedStringConverter()
        {

        }

        public ProtectedStringConverter(ProtectedStringConverterSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// The model is kept only when settings is Replace, and ProtectedValues is created if null
        /// so WriteJson can add to it. For any other setting, _protectedModel stays null.
        /// </summary>
        public ProtectedStringConverter(ProtectedStringConverterSettings settings, IProtectedModel protectedModel)
        {
            _settings = settings;

            if (_settings == ProtectedStringConverterSettings.Replace)
            {
                _protectedModel = protectedModel;

                if (_protectedModel.ProtectedValues == null)
                {
                    _protectedModel.ProtectedValues = new Dictionary<string, string>();
                } // END if (_protectedModel.ProtectedValues == null)
            }
        }

        public ProtectedStringConverter(IProtectedModel protectedModel)
        {
            _settings = ProtectedStringConverterSettings.Replace;
            _protectedModel = protectedModel;
            if (_protectedModel.ProtectedValues == null)
            {
                _protectedModel.ProtectedValues = new Dictionary<string, string>();
            } // END if (_protectedModel.ProtectedValues == null)
        }

        /// <summary>
        /// Switches to Replace but attaches only the dictionary that ReadJson looks placeholders up
        /// in; _protectedModel stays null.
        /// </summary>
        public ProtectedStringConverter(ProtectedModelReplacementDictionary replacementDictionary)
        {
            _settings = ProtectedStringConverterSettings.Replace;
            _replacementDictionary = replacementDictionary;
        }

        /// <summary>
        /// Object input is scanned property by property until its EndObject. Names are matched
        /// case-sensitively, and only string values are taken.
        /// </summary>
        public override ProtectedString ReadJson(JsonReader reader, Type objectType, ProtectedString existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            try
            {
                if (reader.TokenType == JsonToken.StartObject)
                {
                    string? unprotected = null;
                    string? unprotectedValue = null;
                    string? protectedValue = null;
                    string? username = null;
                    do
                    {

                        reader.Read();

                        if (reader.TokenType == JsonToken.PropertyName)
                        {
                            if (string.Compare((string?)reader.Value, PROPERTY_VALUE, false) == 0)
                            {
                                reader.Read();
                                if (reader.TokenType == JsonToken.String)
                                {
                                    unprotected = (string?)reader.Value;
                                }
                            }
                            else if (string.Compare((string?)reader.Value, PROPERTY_PROTECTED, false) == 0)
                            {
                                reader.Read();
                                if (reader.TokenType == JsonToken.String)
                                {
                                    protectedValue = (string?)reader.Value;
                                    // If decryption fails, unprotectedValue stays null, so the
                                    // Value property is used instead when present.
                                    unprotectedValue = ProtectedHelper.Unprotect(protectedValue);
                                }

                            }
                            else if (string.Compare((string?)reader.Value, PROPERTY_USERNAME, false) == 0)
                            {
                                reader.Read();
                                if (reader.TokenType == JsonToken.String)
                                {
                                    username = (string?)reader.Value;
                                }
                            }
                        }
                    } while (reader.TokenType != JsonToken.EndObject);

                    // A protected value that decrypts wins over Value. A missing username falls
                    // back to the current Windows user, and the ciphertext is kept so
                    // ProtectedValueOrReuse can write it back unchanged. If neither property
                    // yields text, the result is null.
                    if (unprotectedValue != null)
                    {
                        if (username == null)
                        {
                            username = WindowsIdentity.GetCurrent().Name;
                        }

                        return new ProtectedString(unprotectedValue, username, true, protectedValue);

                    }
                    else if (unprotected != null)
                    {
                        return new ProtectedString(unprotected);
                    }

                    return null;

                } // END if (reader.TokenType == JsonToken.StartObject)

                // Bare string form: a placeholder known to the replacement dictionary returns its
                // stored ProtectedString. Anything else goes through ProtectedString's explicit
                // conversion from string.
                if(_replacementDictionary != null && _replacementDictionary.TryGetValue((string?)reader.Value, out ProtectedString protectedString))
                {
                    return protectedString;
                }

                return (ProtectedString?)(string?)reader.Value;
            }
            catch (CryptographicException)
            {
                // A cryptographic failure gives a null value instead of failing the whole
                // deserialization.
                return null;
            }
        }



        /// <summary>
        /// null is written as JSON null. A value whose Value is null or empty is written as an
        /// empty string in every mode except AsString.
        /// </summary>
        public override void WriteJson(JsonWriter writer, ProtectedString value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            int length = 0;

            if (value.Value != null)
            {
                length = value.Value.Length;
            }

            if (_settings != ProtectedStringConverterSettings.AsString && _settings != ProtectedStringConverterSettings.Replace)
            {

                if (length > 0)
                {
                    writer.WriteStartObject();

                    // ProtectOn, Encrypt and EncryptIncludeUsername all protect the value; any
                    // other object setting writes the plain text under "Value".
                    if (_settings == ProtectedStringConverterSettings.ProtectOn ||
                        _settings == ProtectedStringConverterSettings.Encrypt ||
                        _settings == ProtectedStringConverterSettings.EncryptIncludeUsername)
                    {
                        var protectedValue = ProtectedValueOrReuse(value);

                        writer.WritePropertyName(PROPERTY_PROTECTED);
                        writer.WriteValue(protectedValue);

                        if (_settings == ProtectedStringConverterSettings.EncryptIncludeUsername)
                        {
                            // Recording the writer's account lets a later read and write by that
                            // same user reuse the ciphertext in ProtectedValueOrReuse.
                            string username = WindowsIdentity.GetCurrent().Name;

                            writer.WritePropertyName(PROPERTY_USERNAME);
                            writer.WriteValue(username);
                        }
                    }
                    else
                    {
                        writer.WritePropertyName(PROPERTY_VALUE);
                        writer.WriteValue(value.ToString());
                    }

                    writer.WriteEndObject();

                    return;
                }
                else
                {
                    writer.WriteValue(string.Empty);
                    return;
                }
            }
            if (_settings == ProtectedStringConverterSettings.Replace)
            {
                // The placeholder is stored on value.ReplacementValue, so the serialized object is
                // changed as a side effect. Only the placeholder reaches the JSON.
                if (length > 0)
                {
                    var protectedValue = ProtectedValueOrReuse(value);

                    var nextValue = GetNext();

                    int totalLength;
                    // The placeholder is "GALLEREL_" plus the counter in hex, padded with
                    // characters of "_GALLEREL" until it is at least as long as the value. Counter
                    // 1 with a 15-character value gives "GALLEREL_01_NOD". Counters above 255 use
                    // four hex digits, so 256 gives "GALLEREL_0100".
                    const string Placeholder = "_" + HIDDEN_PROTECTED_VALUE_GALLEREL;
                    if (nextValue > 255)
                    {
                        // Counter 300 (hex 12C) with a 20-character value: the base
                        // "GALLEREL_012C" is 13 characters, then "_GALLER" pads it to 20, giving
                        // "GALLEREL_012C_GALLER".
                        totalLength = Math.Max(length, Placeholder.Length + 4);
                        value.ReplacementValue = string.Format("{0}_{1:X4}", HIDDEN_PROTECTED_VALUE_GALLEREL, nextValue);
                    }
                    else
                    {
                        // Short values still get the full base: a 3-character value with counter 5
                        // becomes "GALLEREL_05", 11 characters long.
                        totalLength = Math.Max(length, Placeholder.Length + 2);
                        value.ReplacementValue = string.Format("{0}_{1:X2}", HIDDEN_PROTECTED_VALUE_GALLEREL, nextValue);
                    }

                    // Ensure it is at least as long as the value.
                    int count = 0;
                    while (value.ReplacementValue.Length < totalLength)
                    {
                        value.ReplacementValue += Placeholder[count % Placeholder.Length];
                        count++;
                    } // END while (value.ReplacementValue.Length < totalLength)

                    // A new converter restarts its counter at 1. Writing through a fresh converter
                    // with the same model therefore reuses placeholder names and overwrites the
                    // earlier protected text.
                    if (!_protectedModel.ProtectedValues.ContainsKey(value.ReplacementValue))
                    {
                        _protectedModel.ProtectedValues.Add(value.ReplacementValue, protectedValue);
                    }
                    else
                    {
                        _protectedModel.ProtectedValues[value.ReplacementValue] = protectedValue;
                    }

                    writer.WriteValue(value.ReplacementValue);
                }
                else
                {
                    writer.WriteValue(string.Empty);
                    return;
                }
            }
            else
            {
                // Reached only for AsString: the plain text is written as a bare string.
                writer.WriteValue(value.ToString());
            }            
        } // END WriteJson

        /// <summary>
        /// Reuses the stored ciphertext only when the value came from a protected read, still holds
        /// that ciphertext, and its username equals the current Windows user by case-sensitive
        /// comparison. Otherwise the plain text is protected again under the current user, because
        /// CurrentUser-scoped data can only be opened by the account that protected it.
        /// </summary>
        private static string ProtectedValueOrReuse(ProtectedString value)
        {
            string protectedValue;
            if (value.WasProtected && value.EncryptedValue != null)
            {
                if (string.Compare(WindowsIdentity.GetCurrent().Name, value.Username, false) == 0)
                {
                    protectedValue = value.EncryptedValue;
                }
                else
                {
                    // Sender encrypted the value with his account.
                    protectedValue = ProtectedHelper.Protect(value);
                }
            }
            else
            {
                protectedValue = ProtectedHelper.Protect(value);
            }

            return protectedValue;
        }
    }
}
