using System;
using System.Threading;

namespace VALRITO.Libraries.Common.Generic
{
    /// <summary>
    /// A Guid whose last six bytes hold a clock value in milliseconds. SQL Server orders
    /// uniqueidentifiers by those bytes first, so Guids made one after another sort in the order
    /// they were made and are added at the end of an index. It converts to and from Guid.
    /// </summary>
    public struct SequentialGuid
    {
        private static long _lastTime;

        public SequentialGuid(Guid value)
        {
            Value = value;
        }

        public Guid Value { get; }

        public static SequentialGuid NewSequentialGuid()
        {
            // Milliseconds since 0001-01-01 (fits in 48 bits), and always one more than the last
            // value handed out, so two Guids made in the same millisecond still keep their order.
            long last, time;
            do
            {
                last = Interlocked.Read(ref _lastTime);
                time = Math.Max(DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond, last + 1);
            }
            while (Interlocked.CompareExchange(ref _lastTime, time, last) != last);

            var bytes = Guid.NewGuid().ToByteArray();
            // Byte 10 is compared first, so it takes the most significant byte.
            for (var i = 0; i < 6; i++)
            {
                bytes[15 - i] = (byte)(time >> (8 * i));
            }

            return new SequentialGuid(new Guid(bytes));
        }

        public static implicit operator Guid(SequentialGuid sequentialGuid)
        {
            return sequentialGuid.Value;
        }

        public static implicit operator SequentialGuid(Guid guid)
        {
            return new SequentialGuid(guid);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
