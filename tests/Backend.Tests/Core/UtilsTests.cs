using System;
using System.Text;
using System.Threading;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Utils;
using VALRITO.Libraries.Utils.Helpers;
using Xunit;

namespace Backend.Tests.Core
{
    public class UtilsTests
    {
        [Fact]
        public void GZipCompressor_RoundTripsAndRefusesPlainBytes()
        {
            var bytes = Encoding.UTF8.GetBytes(new string('a', 1000) + "<end/>");
            var packed = GZipCompressor.Compress(bytes);

            Assert.True(packed.Length < bytes.Length);
            Assert.Equal(bytes, GZipCompressor.Decompress(packed));
            Assert.ThrowsAny<SystemException>(() => GZipCompressor.Decompress(bytes)); // InvalidDataException, IOException under Mono
        }

        [Fact]
        public void LogAuditHelper_CreatesLogsOfOneCorrelation()
        {
            var helper = new LogAuditHelper("Logging Service", "Database Cleanup Worker");
            var started = helper.CreateLog("Start", LogAuditStatus.Started, LogAuditLevel.Information);
            var ended = helper.CreateLog("End", LogAuditStatus.Failed, LogAuditLevel.Error);

            Assert.NotEqual(Guid.Empty, started.CorrelationId);
            Assert.Equal(started.CorrelationId, ended.CorrelationId);
            Assert.Equal(("Logging Service", "Database Cleanup Worker", (string)null, "End"), (ended.Source, ended.Function, ended.RequestSource, ended.Operation));
            Assert.Equal((LogAuditStatus.Failed, LogAuditLevel.Error), (ended.LogAuditStatus, ended.LogAuditLevel));
        }

        [Fact]
        public void LogAuditHelper_TimerAddsUpUntilReset()
        {
            var helper = new LogAuditHelper("Monitoring Service", "Auto Healing Worker", "api");
            helper.StartTimer(); Thread.Sleep(20); helper.StopTimer();
            Thread.Sleep(300); // not counted
            helper.StartTimer(); Thread.Sleep(20); helper.StopTimer();

            double duration = helper.CreateLog("Run", LogAuditStatus.Succeeded, LogAuditLevel.Information).Duration;
            Assert.InRange(duration, 39, 299);
            Assert.StartsWith("[" + helper.CorrelationId + "] done, ", helper.ToString("done"));
            helper.ResetTimer();
            Assert.Equal(0, helper.CreateLog("Run", LogAuditStatus.Succeeded, LogAuditLevel.Information).Duration);
        }
    }
}
