using System.IO;
using System.IO.Compression;

namespace VALRITO.Libraries.Common.Generic
{
    public static class Streams
    {
        /// <summary>
        /// GZip-compresses the stream from its current position to its end. The result is
        /// positioned at its start; the caller disposes both streams.
        /// </summary>
        public static MemoryStream Compress(Stream stream)
        {
            var compressed = new MemoryStream();
            using (var gzip = new GZipStream(compressed, CompressionMode.Compress, true))
            {
                stream.CopyTo(gzip);
            }

            compressed.Position = 0;
            return compressed;
        }
    }
}
