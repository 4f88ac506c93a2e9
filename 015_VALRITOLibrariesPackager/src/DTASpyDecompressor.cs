/*
 * Turns stored message bodies and context blobs back into usable data. A message body is wrapped
 * in a BizTalkMessagePartStream over an in-memory copy and can be read as text. A context becomes
 * a dictionary. Uncompressed contexts are read with BizTalkContextReader. Compressed ones are
 * unzipped with GZip, then parsed as JSON or deserialized through a binder-limited
 * BinaryFormatter.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.Json;
using DtaSpy;

namespace VALRITO.Libraries.Packager
{
    public sealed class DTASpyDecompressor : IDecompress
    {
        public string DecompressMessage(byte[] bytes)
        {
            // Null or empty input returns an empty string, because the stream method returns null
            // for it.
            if (bytes == null || bytes.Length == 0) return string.Empty;
            using (var DTAMessageStreamReader = DecompressMessageStreamReader(bytes))
            {
                return DTAMessageStreamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Callers must pass non-empty bytes; otherwise the StreamReader constructor gets a null
        /// stream and throws.
        /// </summary>
        public StreamReader DecompressMessageStreamReader(byte[] bytes)
        {
            return new StreamReader(DecompressMessageStream(bytes));
        }

        public Stream DecompressMessageStream(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return null;
            
            // The caller owns the returned stream and must dispose it.
            return new BizTalkMessagePartStream(new MemoryStream(bytes), StreamMode.Read);
        }

        public Dictionary<string, object> DecompressContext(SqlBinary sqlBinary, bool isCompressed)
        {
            if (isCompressed) {
                return DecompressGzipContext (sqlBinary);
            }

            var context = new Dictionary<string, object>();

            if (sqlBinary == (byte[])null || sqlBinary.IsNull)
                return context;
            using (var memoryStream = new MemoryStream(sqlBinary.Value))
            using (var reader = new BizTalkContextReader(memoryStream))
            {
                // Keys join namespace and name with '#', so namespace "ns" and name "P" give
                // "ns#P"; a repeated key makes Add throw.
                foreach (var propParts in reader.ReadContext())
                    context.Add(propParts.Namespace + "#" + propParts.Name, propParts.Value);
            }

            return context;
        }

        private Dictionary<string, object> DecompressGzipContext(SqlBinary sqlBinary)
        {
            var context = new Dictionary<string, object>();

            if (sqlBinary == (byte[])null || sqlBinary.IsNull || sqlBinary.Value.Length == 0)
                return context;

            byte[] data = sqlBinary.Value;
            // A blob longer than four bytes that starts with FF FF FF 00 holds GZip-compressed
            // JSON after that marker, which is skipped.
            if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xFF && data[2] == 0xFF && data[3] == 0x00)
            {
                using (var dataStream = new MemoryStream(data, 4, data.Length - 4))
                using (var decompStream = new GZipStream(dataStream, CompressionMode.Decompress))
                using (var doc = JsonDocument.Parse(decompStream))
                {
                    foreach (var prop in doc.RootElement.EnumerateObject())
                        context.Add(prop.Name, prop.Value.GetString());
                    return context;
                }
            }
            else
            {
                // Without the marker, the whole blob is GZip data of a binary-serialized
                // dictionary.
                var gzipStream = new GZipStream(new MemoryStream((byte[])sqlBinary), CompressionMode.Decompress);

                using (var memoryStream = new MemoryStream())
                {
                    gzipStream.CopyTo(memoryStream);
                    // Rewinding lets deserialization start at the first copied byte.
                    memoryStream.Position = 0;
                    return (Dictionary<string, object>)new BinaryFormatter { Binder = new ContextBinder() }.Deserialize(memoryStream);
                }
            }
        }

        /// <summary>
        /// Binds only the types a context dictionary is written with; its property values are
        /// simple types, which need no binding. Any other type in the blob is refused.
        /// </summary>
        private sealed class ContextBinder : SerializationBinder
        {
            /// <summary>
            /// Types are matched by full name only, so the assembly name plays no part.
            /// </summary>
            private static readonly Type[] ContextTypes = { typeof(Dictionary<string, object>), typeof(KeyValuePair<string, object>), EqualityComparer<string>.Default.GetType() };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // An unlisted type name throws and stops the whole deserialization.
                return ContextTypes.FirstOrDefault(t => t.FullName == typeName) ?? throw new SerializationException("A message context cannot hold the type " + typeName);
            }
        }
    }
}
