/*
 * Tests for the message packager: compressing and decompressing message bodies and context
 * dictionaries, and a part stream that joins body fragments. The fragment test uses reflection to
 * swap the stream's private message manager for a subclass that serves fixed parts, so the body is
 * read from memory.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Packager;
using Xunit;

namespace Backend.Tests.Core
{
    public class PackagerTests
    {
        [Fact]
        public void MessageBody_NoBytesIsNoBody()
        {
            IDecompress decompressor = new DTASpyDecompressor();
            // A null body gives an empty string, while an empty byte array gives a null stream.
            Assert.Equal(string.Empty, decompressor.DecompressMessage(null));
            Assert.Null(decompressor.DecompressMessageStream(new byte[0]));
        }

        [Fact]
        public void Context_RoundTripsThroughGzip()
        {
            var context = new Dictionary<string, object> { { "http://schemas#ReceivedFileName", "in.xml" }, { "ns#Size", 42 }, { "ns#Received", new DateTime(2026, 12, 17) } };
            var packed = new DTASpyCompressor().CompressContext(context);

            var read = new DTASpyDecompressor().DecompressContext(new SqlBinary(packed), true);

            // Both sides are sorted by key, so dictionary order doesn't matter. String, int and
            // DateTime values all survive the round trip.
            Assert.Equal(context.OrderBy(p => p.Key), read.OrderBy(p => p.Key));
        }

        [Fact]
        public void Context_ReadsHeaderedJsonAndEmptyInput()
        {
            var json = new MemoryStream();
            // Four bytes are written before the gzip data. 19 is the UTF-8 length of the JSON text
            // below.
            json.Write(new byte[] { 0xFF, 0xFF, 0xFF, 0x00 }, 0, 4);
            // leaveOpen keeps the memory stream usable once the gzip stream is disposed. Disposing
            // it flushes the compressed bytes before ToArray runs.
            using (var gzip = new GZipStream(json, CompressionMode.Compress, true))
                gzip.Write(Encoding.UTF8.GetBytes("{\"ns#Name\":\"value\"}"), 0, 19);

            var decompressor = new DTASpyDecompressor();
            Assert.Equal("value", decompressor.DecompressContext(new SqlBinary(json.ToArray()), true)["ns#Name"]);
            // Null input gives an empty dictionary with either flag value.
            Assert.Empty(decompressor.DecompressContext(SqlBinary.Null, true));
            Assert.Empty(decompressor.DecompressContext(SqlBinary.Null, false));
        }

        [Fact]
        public void Context_HoldingAnotherTypeIsRefused()
        {
            var packed = new DTASpyCompressor().CompressContext(new Dictionary<string, object> { { "ns#Version", new Version(1, 2) } });

            // A Version value packs without error but fails with SerializationException on
            // unpacking.
            Assert.Throws<SerializationException>(() => new DTASpyDecompressor().DecompressContext(new SqlBinary(packed), true));
        }

        /// <summary>The two stored parts of a fragmented body, as the log database gives them.</summary>
        private class StoredParts : MessageManager
        {
            public StoredParts() : base("Data Source=127.0.0.1;Initial Catalog=PackagerTests", "test") { }

            public override StreamReader GetMessageBody(Guid messageGUID, int partIndex, LogDatabase logDatabase) =>
                partIndex < 2 ? new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes("part " + partIndex + ";"))) : null;
        }

        [Fact]
        public void MessageBody_FragmentedPartsAreJoined()
        {
            var body = new MessageDataPartStream("Data Source=127.0.0.1;Initial Catalog=PackagerTests", Guid.NewGuid(), "test", new LogDatabase());
            typeof(MessageDataPartStream).GetField("messageManager", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(body, new StoredParts());

            Assert.Equal("part 0;part 1;", body.GetMessageBodyStream().ReadToEnd());
        }
    }
}
