/*
 * Returns SqlBinary values for a message stream and a context dictionary; both methods are
 * virtual, so a subclass can supply its own conversion.
 */
using System.Collections.Generic;
using System.IO;
using System.Data.SqlTypes;

namespace VALRITO.Libraries.Packager
{
    public class Compress
    {
        public virtual SqlBinary CompressMessage(Stream stream)
        {
            byte[] mbytes = null;

            return new SqlBinary(mbytes);
        }

        public virtual SqlBinary CompressContext(Dictionary<string, object> list)
        {
            byte[] cbytes = null;

            return new SqlBinary(cbytes);
        }
    }
}
