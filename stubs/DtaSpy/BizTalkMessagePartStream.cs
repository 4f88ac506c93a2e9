// Stand-in for DtaSpy's BizTalkMessagePartStream (the DtaSpy package is not served); written from the callers in
// VALRITO.Libraries.Packager. Layout of its own: blocks of [int32 plain length][int32 packed length][deflate bytes].
using System;
using System.IO;
using System.IO.Compression;

namespace DtaSpy
{
    /// <summary>Packs (Write) or unpacks (Read) a message part body over an inner stream, block by block.</summary>
    public class BizTalkMessagePartStream : Stream
    {
        private const int BlockSize = 64 * 1024;
        private readonly Stream inner;
        private readonly StreamMode mode;
        private readonly MemoryStream pending = new MemoryStream();
        private byte[] block = new byte[0];
        private int blockPosition;
        private bool disposed;

        public BizTalkMessagePartStream(Stream stream, StreamMode mode)
        {
            inner = stream ?? throw new ArgumentNullException(nameof(stream));
            this.mode = mode;
        }

        public override bool CanRead => mode == StreamMode.Read;
        public override bool CanWrite => mode == StreamMode.Write;
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!CanRead) throw new NotSupportedException();
            while (blockPosition == block.Length)
                if (!ReadBlock()) return 0;
            int n = Math.Min(count, block.Length - blockPosition);
            Buffer.BlockCopy(block, blockPosition, buffer, offset, n);
            blockPosition += n;
            return n;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!CanWrite) throw new NotSupportedException();
            pending.Write(buffer, offset, count);
            if (pending.Length >= BlockSize) Flush();
        }

        /// <summary>Writes what is pending as one packed block.</summary>
        public override void Flush()
        {
            if (!CanWrite || pending.Length == 0) return;
            var packed = new MemoryStream();
            using (var deflate = new DeflateStream(packed, CompressionMode.Compress, true))
                deflate.Write(pending.GetBuffer(), 0, (int)pending.Length);
            var header = new BinaryWriter(inner);
            header.Write((int)pending.Length);
            header.Write((int)packed.Length);
            header.Flush();
            inner.Write(packed.GetBuffer(), 0, (int)packed.Length);
            pending.SetLength(0);
        }

        private bool ReadBlock()
        {
            var header = new byte[8];
            int got = ReadFully(inner, header, 8);
            if (got == 0) return false;
            if (got < 8) throw new InvalidDataException("Truncated message part block header.");
            int plainLength = BitConverter.ToInt32(header, 0), packedLength = BitConverter.ToInt32(header, 4);
            var packed = new byte[packedLength];
            if (ReadFully(inner, packed, packedLength) < packedLength) throw new InvalidDataException("Truncated message part block.");
            block = new byte[plainLength];
            using (var deflate = new DeflateStream(new MemoryStream(packed), CompressionMode.Decompress))
                if (ReadFully(deflate, block, plainLength) < plainLength) throw new InvalidDataException("Message part block is shorter than its header says.");
            blockPosition = 0;
            return true;
        }

        private static int ReadFully(Stream stream, byte[] buffer, int count)
        {
            int total = 0, n;
            while (total < count && (n = stream.Read(buffer, total, count - total)) > 0) total += n;
            return total;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !disposed) { Flush(); disposed = true; }
            base.Dispose(disposing);
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
