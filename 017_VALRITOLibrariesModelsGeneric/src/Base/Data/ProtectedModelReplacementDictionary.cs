/*
 * Builds a lookup of protected strings from a protected model's JSON, read from either a stream or
 * a string. Both constructors pass the empty dictionary to a ProtectedModelConverter and discard
 * the deserialized model, so the dictionary is the only result they keep.
 */
using VALRITO.Models.Generic.Converters;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VALRITO.Libraries.Models.Generic.Base.Data
{
    public class ProtectedModelReplacementDictionary
    {
        private readonly Dictionary<string, ProtectedString> _replacementValues;

        public ProtectedModelReplacementDictionary(System.IO.Stream iProtectedModelJsonStream)
        {
            _replacementValues = new Dictionary<string, ProtectedString>();

            // Disposing the StreamReader also disposes the caller's stream, so that stream cannot
            // be read after construction.
            using (var streamReader = new System.IO.StreamReader(iProtectedModelJsonStream))
            using (var jsonReader = new JsonTextReader(streamReader))
            {
                var serializer = new JsonSerializer();
                serializer.Converters.Add(new ProtectedModelConverter(_replacementValues));

                serializer.Deserialize<ProtectedModel>(jsonReader);
            }                
        }

        public ProtectedModelReplacementDictionary(string iProtectedModelJsonString)
        {
            _replacementValues = new Dictionary<string, ProtectedString>();

            JsonConvert.DeserializeObject<ProtectedModel>(iProtectedModelJsonString, new ProtectedModelConverter(_replacementValues));
        }

        /// <summary>
        /// A null key makes Dictionary.TryGetValue throw; the catch turns that into a false result
        /// with a null output.
        /// </summary>
        internal bool TryGetValue(string key, out ProtectedString protectedString)
        {
            try
            {
                return _replacementValues.TryGetValue(key, out protectedString);
            }
            catch
            {
                protectedString = null;

                return false;
            }
        }
    }
}
