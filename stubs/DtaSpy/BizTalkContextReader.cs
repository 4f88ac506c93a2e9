// Stand-in for DtaSpy's BizTalkContextReader (the DtaSpy package is not served); written from the callers in
// VALRITO.Libraries.Packager. Layout of its own: [int32 count], then per property namespace, name (length-prefixed
// UTF-8 strings), a TypeCode byte and the value (String, Int32, Int64, Boolean, DateTime as ticks, Double).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DtaSpy
{
    /// <summary>One context property: its namespace, name and value.</summary>
    public class BizTalkContextProperty
    {
        public string Namespace { get; set; }
        public string Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>Reads the properties of a stored message context.</summary>
    public class BizTalkContextReader : IDisposable
    {
        private readonly BinaryReader reader;

        public BizTalkContextReader(Stream stream)
        {
            reader = new BinaryReader(stream, Encoding.UTF8, true);
        }

        public IEnumerable<BizTalkContextProperty> ReadContext()
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                yield return new BizTalkContextProperty { Namespace = reader.ReadString(), Name = reader.ReadString(), Value = ReadValue() };
        }

        private object ReadValue()
        {
            var type = (TypeCode)reader.ReadByte();
            switch (type)
            {
                case TypeCode.String: return reader.ReadString();
                case TypeCode.Int32: return reader.ReadInt32();
                case TypeCode.Int64: return reader.ReadInt64();
                case TypeCode.Boolean: return reader.ReadBoolean();
                case TypeCode.DateTime: return new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
                case TypeCode.Double: return reader.ReadDouble();
                default: throw new InvalidDataException("Unknown context value type " + type + ".");
            }
        }

        public void Dispose() => reader.Dispose();
    }
}
