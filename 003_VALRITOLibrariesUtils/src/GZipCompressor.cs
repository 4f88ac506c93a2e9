using System.IO;
using System.IO.Compression;

namespace VALRITO.Libraries.Utils
{
    /// <summary>
    /// Packs and unpacks byte arrays in the gzip format (stored files, configurations and message bodies).
    /// </summary>
    public static class GZipCompressor
    {
        /// <summary>
        /// Returns the gzip-compressed form of the bytes.
        /// </summary>
        public static byte[] Compress(byte[] bytes)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// Returns the bytes held in gzip-compressed data; data that is not gzip throws.
        /// </summary>
        public static byte[] Decompress(byte[] bytes)
        {
            using (var gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
