/*
 * Reads numbered parts one after another as a single byte stream. Read opens the next part only
 * when the current one reports 0 bytes. It takes raw bytes from the StreamReader's BaseStream
 * rather than decoded text. Once ReadDataPart gives null, Read stays at the end and never asks
 * again.
 */
using System;
using System.IO;

namespace VALRITO.Libraries.Common.Streams
{
    /// <summary>
    /// A read-only stream that joins numbered parts. Parts are read in order from index 0 through
    /// ReadDataPart until it returns null, which ends the stream.
    /// </summary>
    public abstract class MultiStream : Stream
    {
        /// <summary>
        /// Index for the next ReadDataPart call. It starts at 0 and grows by one for each call,
        /// including the final call that returns null.
        /// </summary>
        private int _nextPartIndex;
        private Stream _currentPart;
        private bool _ended;

        public abstract StreamReader ReadDataPart(int dataPartIndex);

        public override int Read(byte[] buffer, int offset, int count)
        {
            while (!_ended)
            {
                if (_currentPart == null)
                {
                    var reader = ReadDataPart(_nextPartIndex++);
                    if (reader == null)
                    {
                        _ended = true;
                        break;
                    }

                    _currentPart = reader.BaseStream;
                }

                // One call never crosses parts: with parts of 3 and 2 bytes and count 10, Read
                // returns 3, then 2, then 0.
                var read = _currentPart.Read(buffer, offset, count);
                if (read > 0)
                {
                    return read;
                }

                // An exhausted part is disposed here rather than at the end, so at most one part
                // is open at a time.
                _currentPart.Dispose();
                _currentPart = null;
            }

            return 0;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the part in use is open; parts not yet requested are never asked for.
                _currentPart?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
