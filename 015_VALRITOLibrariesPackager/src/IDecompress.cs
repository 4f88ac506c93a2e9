/*
 * Declares how stored bytes are turned back into message text, readers or streams, and context
 * dictionaries.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;

namespace VALRITO.Libraries.Packager
{
    public interface IDecompress
    {
        string DecompressMessage(byte[] bytes);
        StreamReader DecompressMessageStreamReader(byte[] bytes);
        Stream DecompressMessageStream(byte[] bytes);
        /// <summary>
        /// The flag lets one method serve both compressed and plain context bytes.
        /// </summary>
        Dictionary<string, object> DecompressContext(SqlBinary sqlBinary, bool isCompressed);
    }
}
