/*
 * Abstract string wrapper: JSON goes through TreatAsStringConverter, while ISerializable stores
 * _value under the key "Value" and the serialization constructor reads it back.
 */
using VALRITO.Models.Generic.Converters;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace VALRITO.Models.Generic.Base.Abstract
{
    [Serializable]
    [JsonConverter(typeof(TreatAsStringConverter))]
    public abstract class BaseString : ISerializable
    {
        protected string _value;
        public BaseString()
        {
        }
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Value", _value);
        }
        /// <summary>
        /// Each concrete subclass needs its own constructor with this signature that calls this
        /// one, or deserialization can't rebuild it.
        /// </summary>
        public BaseString(SerializationInfo info, StreamingContext context)
        {
            _value = (string)info.GetValue("Value", typeof(string));
        }
    }
}
