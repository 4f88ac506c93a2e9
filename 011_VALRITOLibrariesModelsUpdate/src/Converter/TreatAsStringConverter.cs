namespace VALRITO.Libraries.Models.Update.Converter
{
  using System;
  using Newtonsoft.Json;

  // Catch all attempts to deserialize a string property into an object,
  // with the exception of dates.  Since this converter leverages constructor
  // serialization for types it does not fully control, any use of the
  // converter will insist on reconstructing a string by calling obj.ToString().
  internal class TreatAsStringConverter : JsonConverter
  {
    /// <summary>
    /// Only string types pass, so the attribute on AbstractStringBase does not make these types
    /// accepted as they stand.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
      return ( typeof(string).IsAssignableFrom(objectType) );
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      if ( objectType == typeof(string) ) { return ( reader.Value?.ToString() ); }
      // Other types get the raw token passed to a constructor with one argument; the type needs such a
      // constructor, such as the string ones on Environment and Password.
      return ( Activator.CreateInstance(objectType, new object[] { reader.Value }) );
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      if ( value == null ) { writer.WriteNull(); return; }
      // Writes the ToString value, so string wrappers show up in JSON as plain strings.
      writer.WriteValue(value.ToString());
    }
  }
}
