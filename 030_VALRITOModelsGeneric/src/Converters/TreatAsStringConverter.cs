/*
 * Newtonsoft converter that binds only string-typed members. It reads any scalar token as text, so
 * a JSON number 42 arrives as "42", and writes values through ToString.
 */
using VALRITO.Models.Generic.Base.Data;
using Newtonsoft.Json;
using System;

namespace VALRITO.Models.Generic.Converters
{
    public class TreatAsStringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(string).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (objectType == typeof(string))
                return reader.Value?.ToString();
            // For a non-string target type, the raw token value is passed to that type's
            // one-argument constructor.
            return Activator.CreateInstance(objectType, new object[] { reader.Value });
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteValue(value.ToString());
        }
    }
}
