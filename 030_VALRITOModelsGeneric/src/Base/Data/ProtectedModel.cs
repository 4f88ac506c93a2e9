/*
 * ProtectedModel carries an optional map of protected values, written last in JSON and dropped
 * when null. ProtectedModelReplacementDictionary parses protected-model JSON from a stream or a
 * string with a ProtectedModelConverter that is handed its private dictionary; the parsed model is
 * thrown away, and only that dictionary is kept, for internal TryGetValue lookups.
 */
using VALRITO.Models.Generic.Converters;
using Newtonsoft.Json;
using VALRITO.Libraries.Models.Generic.Base.Data;
using System;
using System.Collections.Generic;
using System.IO;

namespace VALRITO.Models.Generic.Base.Data
{
    public class ProtectedModel : IProtectedModel
    {
        [JsonProperty(Order = Int32.MaxValue, NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> ProtectedValues { get; set; }
    }




    public class ProtectedModelReplacementDictionary
    {
        private readonly Dictionary<string, ProtectedString> _replacementValues;
        public ProtectedModelReplacementDictionary(Stream iProtectedModelJsonStream)
        {
            _replacementValues = new Dictionary<string, ProtectedString>();
            // Disposing the StreamReader also closes the caller's stream, so it can't be reused
            // afterwards.
            using (StreamReader file = new StreamReader(iProtectedModelJsonStream))
            using (JsonTextReader reader = new JsonTextReader(file))
            {
                JsonSerializer seri = new JsonSerializer();
                seri.Converters.Add(new ProtectedModelConverter(_replacementValues));
                seri.Deserialize<Generic.Base.Data.ProtectedModel>(reader);
            }
        }
        public ProtectedModelReplacementDictionary(string iProtectedModelJsonString)
        {
            _replacementValues = new Dictionary<string, ProtectedString>();
            JsonConvert.DeserializeObject<Generic.Base.Data.ProtectedModel>(iProtectedModelJsonString, new ProtectedModelConverter(_replacementValues));
        }
        /// <summary>
        /// Returns false with a null out value when the key is absent.
        /// </summary>
        internal bool TryGetValue(string key, out ProtectedString protectedString)
        {
            return _replacementValues.TryGetValue(key, out protectedString);
        }
    }
}
