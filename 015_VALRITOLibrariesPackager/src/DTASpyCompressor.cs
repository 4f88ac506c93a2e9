/*
 * Packs a raw message body into the DtaSpy BizTalk message part format, and packs a context
 * dictionary as a gzip-compressed BinaryFormatter graph. Each method builds its result in a
 * MemoryStream and returns the bytes, which DTASpyDecompressor reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using DtaSpy;

namespace VALRITO.Libraries.Packager
{
    public sealed class DTASpyCompressor
    {
        public byte[] CompressMessage(byte[] content)
        {
            using (var output = new MemoryStream())
            {
                // The part stream and writer are disposed before ToArray so everything written
                // through them reaches output; BinaryWriter.Write(byte[]) writes the bytes with no
                // length prefix.
                using (var DTAStream = new BizTalkMessagePartStream(output, StreamMode.Write))
                using (var writer = new BinaryWriter(DTAStream))
                {
                    writer.Write(content);
                }

                return output.ToArray();
            }
        }

        public byte[] CompressContext(IDictionary<string, object> context)
        {
            BinaryFormatter BF = new BinaryFormatter();
            using (MemoryStream memoryOutputStream = new MemoryStream())
            {
                BF.Serialize(memoryOutputStream, context);
                // Serialize leaves the position at the end, so without rewinding CopyTo would copy
                // nothing.
                memoryOutputStream.Position = 0;
                using (MemoryStream outputStream = new MemoryStream())
                {
                    // The GZipStream must be closed before ToArray, because only closing writes
                    // the final compressed block and the gzip footer.
                    using (GZipStream compressStream = new GZipStream(outputStream, CompressionMode.Compress))
                    {
                        memoryOutputStream.CopyTo(compressStream);
                    }
                    return outputStream.ToArray();
                }
            }
        }
    }
}
