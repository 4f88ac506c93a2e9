/*
 * Base for string wrapper types: it holds one string in _value, and binary serialization writes
 * and reads it under the key Value. The JsonConverter attribute routes JSON through
 * TreatAsStringConverter, so a wrapper is written as its ToString text and read back through a
 * one-argument constructor.
 */
namespace VALRITO.Libraries.Models.Update.Base
{
  using System;
  using System.Runtime.Serialization;

  using Newtonsoft.Json;

  [Serializable]
  [JsonConverter(typeof(Converter.TreatAsStringConverter))]
  public abstract class AbstractStringBase : ISerializable
  {
    protected string _value;

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("Value", _value);
    }

    public AbstractStringBase()
    {
    }

    public AbstractStringBase(SerializationInfo info, StreamingContext context)
    {
      this._value = ((string)info.GetValue("Value", typeof(string)));
    }
  }
}
