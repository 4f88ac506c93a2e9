using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LazyCache;
using VALRITO.Libraries.Common.Assemblies;
using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Common.EDI;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Common.ProductSecurity;
using VALRITO.Libraries.Common.Streams;
using Xunit;

namespace Backend.Tests.Core.Common
{
    public class CommonTests
    {
        [Fact]
        public void SequentialGuids_SortInCreationOrderUnderSqlServerOrdering()
        {
            var guids = Enumerable.Range(0, 2000).Select(_ => (Guid)SequentialGuid.NewSequentialGuid()).ToList();

            for (var i = 1; i < guids.Count; i++)
            {
                Assert.True(new SqlGuid(guids[i - 1]).CompareTo(new SqlGuid(guids[i])) < 0, $"Guid {i} sorts before guid {i - 1}");
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("not a key")]
        [InlineData("ZGF0YQ==:c2lnbmF0dXJl")]
        public void ProductKeyCheck_RefusesEveryMadeUpKey(string key)
        {
            Assert.False(SerialKeyVerification.KeyIsValid(ProductCategory.EntireSuite, "Customer", key));
            Assert.False(SerialKeyVerification.KeyIsValid(ProductCategory.GallerelCore, "Customer", key));
        }

        [Fact]
        public void ProgramRSA_WithoutTheMakersKey_VerifiesAndReadsNothing()
        {
            var data = Encoding.UTF8.GetBytes("data");

            Assert.False(new ProgramRSA().VerifyHash(data, new byte[256]));
            Assert.False(SerialKeyVerification.VerifyKey(3, "Customer", Convert.ToBase64String(data) + ":" + Convert.ToBase64String(new byte[256])).IsValid);
            Assert.Throws<CryptographicException>(() => new ProgramRSA().DecryptData(data));
        }

        [Fact]
        public void DateAndTimeHelpers_CutToTheirUnits()
        {
            var value = new DateTime(2024, 3, 5, 10, 47, 12, 500, DateTimeKind.Utc);
            Assert.Equal(new DateTime(2024, 3, 5, 10, 47, 12, DateTimeKind.Utc), DateTimes.StartOf(value, DateTimes.Unit.Second));
            Assert.Equal(new DateTime(2024, 3, 5, 10, 47, 0, DateTimeKind.Utc), DateTimes.StartOf(value, DateTimes.Unit.Minute));
            Assert.Equal(new DateTime(2024, 3, 5, 10, 0, 0, DateTimeKind.Utc), DateTimes.StartOf(value, DateTimes.Unit.Hour));
            Assert.Equal(DateTimeKind.Utc, DateTimes.StartOf(value, DateTimes.Unit.Day).Kind);

            var to = new DateTimeOffset(2024, 3, 5, 10, 0, 0, TimeSpan.Zero).AddTicks(12345);
            Assert.Equal((1, 234, 500), (to.Millisecond, to.Microseconds(), to.Nanoseconds()));

            var span = new TimeSpan(1, 2, 0, 4, 570);
            Assert.Equal(new TimeSpan(1, 2, 0, 4, 500), TimeSpans.Floor(span, 1));
            Assert.Equal("1 day, 2 hours, 4.5 seconds", TimeSpans.ToReadableString(TimeSpans.Floor(span, 1), 1, TimeSpans.DisplayFormat.Complete));
            Assert.Equal("-0.35s", TimeSpan.FromMilliseconds(-350).ToReadableString());
            Assert.Equal("3m", TimeSpan.FromMinutes(3).ToReadableString());
        }

        [Fact]
        public void Caches_OfOneName_AreSharedAndListTheirKeys()
        {
            var name = Guid.NewGuid().ToString();
            IAppCache first = new CachingService(CacheManager.Instance.GetCache(name));
            IAppCache second = new CachingService(CacheManager.Instance.GetCache(name));

            first.Add("Roles_1", 1);

            Assert.Equal(1, second.Get<int>("Roles_1"));
            Assert.Equal(new[] { "Roles_1" }, ((NamedCacheProvider)second.CacheProvider).Keys);
            Assert.Empty(CacheManager.Instance.GetCache(name + "2").Keys);
        }

        [Fact]
        public void Plugins_FileThatIsNoAssembly_IsReportedAndSkipped()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                File.WriteAllText(Path.Combine(folder, "broken.dll"), "not an assembly");

                var plugins = Plugins.GetPluginsSafe<IDisposable>(folder, out List<PluginLoadingError> errors, "*.dll");

                Assert.Empty(plugins);
                var error = Assert.Single(errors);
                Assert.Equal("broken.dll", Path.GetFileName(error.Filename));
                Assert.IsType<BadImageFormatException>(error.Exception);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void EdifactUnhHeader_IsReadWithUnaDelimitersAndReleaseCharacter()
        {
            var body = "UNA:+.? 'UNB+UNOC:3+SENDER+RECEIVER+240305:1047+1'\r\nUNH+REF?+1+ORDERS:D:96A:UN:EAN008'BGM+220+1'";

            var header = new EDIParser(body.Substring(0, 9)).ParseEdifactUNHHeader(body);

            Assert.Equal(("REF+1", "ORDERS", "D", "96A", "UN", "EAN008", ""),
                (header["MessageReferenceNumber"], header["MessageType"], header["MessageVersionNumber"], header["MessageReleaseNumber"],
                 header["ControllingAgencyCoded"], header["AssociationAssignedCode"], header["CodeListDirectoryVersionNumber"]));
            Assert.Null(new EDIParser("").ParseEdifactUNHHeader("<xml/>"));
        }

        private class PartsStream : MultiStream
        {
            private readonly string[] _parts;
            public PartsStream(params string[] parts) { _parts = parts; }
            public override StreamReader ReadDataPart(int index) =>
                index < _parts.Length ? new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(_parts[index]))) : null;
        }

        [Fact]
        public void MultiStream_JoinsPartsInOrderUntilNoPartIsLeft()
        {
            Assert.Equal("first-second-", new StreamReader(new PartsStream("first-", "", "second-")).ReadToEnd());
        }
    }
}
