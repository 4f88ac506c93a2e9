/*
 * Abstract string wrapper that saves its raw value under the key Value for runtime serialization
 * and uses TreatAsStringConverter for JSON.
 */
using VALRITO.Models.Generic.Converters;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace VALRITO.Libraries.Models.Generic.Base.Abstract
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
        /// Restores _value from the Value entry that GetObjectData writes, so the two must use the
        /// same key.
        /// </summary>
        public BaseString(SerializationInfo info, StreamingContext context)
        {
            _value = (string)info.GetValue("Value", typeof (string));
        }
    }
}
