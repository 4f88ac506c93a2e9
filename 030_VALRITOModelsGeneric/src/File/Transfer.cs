/*
 * Serializable file payload. Size is stored on its own and is not derived from Content's length.
 */
using System;

namespace VALRITO.Models.Generic.File
{
    [Serializable]
    public class Transfer
    {
        public string Name { get; set; }

        public string ContentType { get; set; }

        public long Size { get; set; }

        public byte[] Content { get; set; }

        public FileFormat Format { get; set; }
    }
}
