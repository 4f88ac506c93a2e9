/*
 * Tests the logging service in three ways: by calling its running web host over HTTP, by calling
 * its internal work items through reflection, and by calling the libraries it builds on directly.
 * Every test class in the WorkItemControllerCollection runs one after another, not in parallel.
 * xUnit creates the SqlServerStandIn fixture once for this class; it supplies a connection string
 * and the API key the service saves when it starts. Internal types are looked up by full name in
 * the Core assembly. WorkItem builds one without running a constructor, and Call invokes a
 * non-public instance method on it. Get sends the HTTP requests and returns error statuses instead
 * of throwing them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Gallerel.BizTalk.Logging;
using Gallerel.Plugin.MessageEncoding.MIME;
using Gallerel.Service.LoggingService;
using Gallerel.Service.LoggingService.Models;
using LazyCache;
using Newtonsoft.Json.Linq;
using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;
using VALRITO.Libraries.Service.Contracts;
using Xunit;

namespace Backend.Tests.Logging
{
    using Core = Gallerel.Service.LoggingService.Core;

    /// <summary>A search field plug-in: the value after "expression=" in the body.</summary>
    public class KeyValuePlugin : ISearchFieldExpressionType
    {
        /// <summary>
        /// A fixed GUID, so the plug-in test can tell that the plug-in it loaded is this class from
        /// the copied assembly.
        /// </summary>
        public Guid PluginGUID => new Guid("3F1C2B7E-0000-4000-8000-000000000001");
        public string Name => "Key value";
        public string Description => "value after key=";
        /// <summary>
        /// Settable, because the loader assigns the id under which the database registers the
        /// plug-in; the checker test expects 2.
        /// </summary>
        public int SearchFieldExpressionTypeId { get; set; }

        public string ExtractValueFromMessage(string expression, Stream stream)
        {
            // Reads from the stream's current position to the end. The reader is never disposed,
            // so the caller's stream is not closed by it.
            var text = new StreamReader(stream).ReadToEnd();
            // Ordinal search for the first "expression=". For example, with expression "Id" and
            // text "a=1;Id=42;b=2", start is the index of "Id=".
            var start = text.IndexOf(expression + "=", StringComparison.Ordinal);
            // An absent key is an error, not an empty value.
            if (start < 0) throw new InvalidDataException("no " + expression);
            // Continuing the example, skipping the key and "=" leaves "42;b=2", and splitting on
            // ';' keeps "42"; a value with no ';' after it runs to the end of the text.
            return text.Substring(start + expression.Length + 1).Split(';')[0];
        }
    }

    [Collection(WorkItemControllerCollection.Name)]
    public class LoggingServiceTests : IClassFixture<SqlServerStandIn>
    {
        /// <summary>
        /// One instance shared by every test in this class, handed in by xUnit through the
        /// constructor.
        /// </summary>
        private readonly SqlServerStandIn _sqlServer;

        public LoggingServiceTests(SqlServerStandIn sqlServer)
        {
            _sqlServer = sqlServer;
        }

        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=GallerelConfig;User ID=t;Password=t";

        /// <summary>
        /// Settings for the tests that build work items directly; the connection string can be
        /// swapped for one from WithPluginFolder.
        /// </summary>
        private static IServiceSettings Settings(string connectionString = ConnectionString) => new ExtendedServiceSettings { ServiceName = "LoggingTest", ConnectionString = connectionString, DefaultCacheTime = 5 };

        /// <summary>
        /// A configuration database of the test's own whose plug-in folder parameter is the folder: the service
        /// reads the parameter through its cache of that database before asking the database.
        /// </summary>
        private string WithPluginFolder(string folder)
        {
            // A fresh Application Name makes the connection string unique, so CacheManager returns
            // a cache that no other test has filled.
            var connectionString = _sqlServer.ConnectionString + ";Application Name=" + Guid.NewGuid();
            // The parameter goes into the cache, not the database, so the service finds the folder
            // without a query.
            new CachingService(CacheManager.Instance.GetCache(connectionString))
                .Add(VALRITO.Libraries.Core.SystemParameterKeys.SearchFieldExpressionTypesPluginFolder, new SystemParameter { Value = folder });
            return connectionString;
        }

        /// <summary>
        /// Sends a POST with a JSON body when json is given, otherwise a GET. Body is filled only
        /// on a success status; on an HTTP error status it is null. A WebException that carries no
        /// HTTP response, such as a refused connection, still propagates.
        /// </summary>
        private static HttpStatusCode Get(string url, string apiKey, out string body, string json = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (apiKey != null) request.Headers["X-ApiKey"] = apiKey;
            if (json != null)
            {
                request.Method = "POST";
                request.ContentType = "application/json";
                // The request body must be written and closed before GetResponse sends the
                // request.
                using (var writer = new StreamWriter(request.GetRequestStream())) writer.Write(json);
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    body = new StreamReader(response.GetResponseStream()).ReadToEnd();
                    return response.StatusCode;
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                // An HTTP error status arrives as a WebException that holds the response, so the
                // status is returned and the test can assert on it.
                body = null;
                return response.StatusCode;
            }
        }

        [Fact]
        public void CoreStartsAgainstTheConfigurationDatabaseAndItsWebServiceHostAnswers()
        {
            // As 012's host builds them, on the stand-in.
            IServiceSettings settings = new ExtendedServiceSettings
            {
                ServiceName = "LoggingTest",
                ConnectionString = _sqlServer.ConnectionString,
                DefaultCacheTime = 5,
                CacheKey_SearchFieldsInMessageTypes_ActiveDatabase = Guid.NewGuid().ToString(),
                CacheKey_SearchFieldsInMessageTypes_ArchiveDatabase = Guid.NewGuid().ToString(),
                SqlAuthentication = new SqlAuthentication { UserId = "gallerel", Password = "change-me" }
            };
            ServiceProcess.Prepare();
            // The Core constructor takes the settings by ref and starts the service, including its
            // web host.
            var core = new Core(ref settings);
            try
            {
                // The endpoint is the configuration's; the key is the one the start saved.
                const string uri = "http://127.0.0.1:25394/Gallerel/LoggingService/";
                // Looks up the key the service stored for this service name and endpoint, since
                // requests without it are refused.
                var apiKey = _sqlServer.SavedApiKey("LoggingService", uri);

                // IsAlive needs no key and answers the literal text true.
                Assert.Equal(HttpStatusCode.OK, Get(uri + "IsAlive", null, out var alive));
                Assert.Equal("true", alive);

                // The same request is refused without the X-ApiKey header and answered with it.
                Assert.Equal(HttpStatusCode.Unauthorized, Get(uri + "Actions?filter=", null, out _));
                Assert.Equal(HttpStatusCode.OK, Get(uri + "Actions?filter=", apiKey, out var actions));
                Assert.Contains("SearchFieldExpressionTest", actions);
                Assert.Contains("Reindex", actions);

                // A message type is re-indexed in every log database: the stand-in has one, which
                // answers two events.
                Assert.Equal(HttpStatusCode.OK, Get(uri + "Reindex", apiKey, out var reindexed, "[{\"MessageTypeId\":1}]"));
                // The "$.." path finds the first item's Data wherever it sits in the envelope;
                // here it must be true.
                Assert.True((bool)JObject.Parse(reindexed).SelectToken("$..Items[0].Data"));
                // NumberOfItems counts the events re-indexed, two in this database.
                Assert.Equal(2, (int)JObject.Parse(reindexed).SelectToken("$..Pagination.NumberOfItems"));

                // Expression type 1 takes the value of the context property the expression names.
                Assert.Equal(HttpStatusCode.OK, Get(uri + "SearchFieldExpressionTest", apiKey, out var tested, "{\"SearchFieldExpressionTypeId\":1,\"Expression\":\"Sender\",\"Context\":{\"Sender\":\"Jane\"}}"));
                // The first extracted value is the context property the expression names.
                Assert.Equal("Jane", (string)JObject.Parse(tested).SelectToken("$..Items[0].Data.Values[0]"));
            }
            finally
            {
                // Stop runs even when an assertion fails, so the port is released for the other
                // tests in the collection.
                core.Stop();
            }
        }

        [Fact]
        public void PluginCheckerLoadsTheSearchFieldPluginsOfItsFolderForTheService()
        {
            // A fresh folder per run, so no plug-in from another run is found.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid())).FullName;
            // Copies this test assembly, which contains KeyValuePlugin, into the folder as the
            // only DLL to scan.
            File.Copy(typeof(KeyValuePlugin).Assembly.Location, Path.Combine(folder, "Plugins.dll"));
            // The checker adds each plug-in it loads to this bag, which the test reads afterwards.
            var plugins = new ConcurrentBag<ProcessingPlugin>();
            // The constructor is not public, so it is found with the NonPublic binding flag; the
            // four arguments are passed in the constructor's parameter order.
            var checker = Activator.CreateInstance(typeof(Core).Assembly.GetType("Gallerel.Service.LoggingService.WorkItems.PluginCheckerWorkerItem"),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { 60000d, "test", Settings(WithPluginFolder(folder)), plugins }, null);

            // One synchronous pass of the work item, run without its timer.
            Call(checker, "Run");

            // The stand-in's data file has the plug-in registered as expression type 2.
            var plugin = Assert.Single(plugins).Plugin;
            // Assert.Single fails on zero or several plug-ins, so exactly one was loaded.
            Assert.Equal(new KeyValuePlugin().PluginGUID, plugin.PluginGUID);
            Assert.Equal(2, plugin.SearchFieldExpressionTypeId);
        }

        [Fact]
        public void MimePluginsConvertMessages()
        {
            // Reads from the stream's current position, so each Convert must return its stream
            // rewound to the start.
            string Read(MemoryStream s) => new StreamReader(s).ReadToEnd();

            Assert.Equal("T3JkZXIgNDI=", Read(new Base64Encode().Convert(new MemoryStream(Encoding.UTF8.GetBytes("Order 42")), out var encoding)));
            // Decoding skips the CRLF break inside the encoded text and gives back the original
            // text.
            Assert.Equal("Order 42", Read(new Base64Decode().Convert(new MemoryStream(Encoding.ASCII.GetBytes("T3Jk\r\nZXIgNDI=")), out encoding)));

            var mail = "From: a@example.com\r\nSubject: Order\r\nContent-Type: text/plain; charset=iso-8859-1\r\n\r\nK\u00f6p 42\r\n";
            // The bytes are written in the charset the header names; MailToText decodes the body
            // with that charset and reports its name through encoding. TrimEnd drops the body's
            // trailing CRLF.
            Assert.Equal("K\u00f6p 42", Read(new MailToText().Convert(new MemoryStream(Encoding.GetEncoding("iso-8859-1").GetBytes(mail)), out encoding)).TrimEnd());
            Assert.Equal("iso-8859-1", encoding);

            // Input that is no single-part text mail comes back unchanged.
            Assert.Equal("plain", Read(new MailToText().Convert(new MemoryStream(Encoding.UTF8.GetBytes("plain")), out encoding)));
        }

        [Fact]
        public void BusinessLoggerWritesLogEventFile()
        {
            // A fresh output folder per run, so the single-file assertion sees only this write.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bizlog-" + Guid.NewGuid())).FullName;
            var logger = new BusinessLogger { OutputPath = folder, LogAgentValueId = 7, MessageTypeName = "Orders", Body = "Hello" };
            logger.AddContextValue("Sender", "Jane");
            // Write puts the event in a file under OutputPath.
            logger.Write();

            // Exactly one file must match the LogEvent_*.json pattern.
            var file = Assert.Single(Directory.GetFiles(folder, "LogEvent_*.json"));
            var json = JObject.Parse(File.ReadAllText(file));
            Assert.Equal(7, (int)json["LogAgentValueId"]);
            // MessageTypeName is written under the key OriginalMessageTypeName.
            Assert.Equal("Orders", (string)json["OriginalMessageTypeName"]);
            // The body is stored in its encoded form, not as the plain text that was set.
            Assert.Equal("SGVsbG8=", (string)json["Body"]);
            // Context values are nested under Context, keyed by the name given to AddContextValue.
            Assert.Equal("Jane", (string)json["Context"]["Sender"]);
        }

        [Fact]
        public void LogPointCountsEachEventInTheTimeBucketsOfItsLogTime()
        {
            var helper = new VALRITO.Libraries.Core.Helpers.LogPointMetricHelper(ConnectionString, "test");
            // The metrics come from the helper, so they carry the interval buckets it fills.
            var logPoint = new LogPoint { Metrics = helper.CreateMetrics() };

            // Two events 30 seconds apart that fall in different minutes but in the same hour and
            // day.
            foreach (var seen in new[] { new DateTime(2024, 5, 1, 10, 42, 17), new DateTime(2024, 5, 1, 10, 41, 47) })
            {
                // LastSeen is the time the helper buckets by, so it is set before each Add.
                logPoint.LastSeen = seen;
                helper.Add(logPoint);
            }

            var metric = logPoint.Metrics.Single();
            // MetricValues is keyed by interval and bucket start time; GetLongValue reads that
            // bucket's count.
            long Count(MetricIntervalTypes interval, DateTime start) => metric.MetricValues[new KeyValuePair<MetricIntervalTypes, DateTime>(interval, start)].GetLongValue(metric);
            // The two events fall in two different seconds, so there are two second buckets.
            Assert.Equal(2, metric.MetricValues.Count(v => v.Key.Key == MetricIntervalTypes.Seconds));
            // The 10:42:17 event is counted in the 10:42 minute bucket and the 10:41:47 event in
            // the 10:41 bucket.
            Assert.Equal((1, 1), (Count(MetricIntervalTypes.Minutes, new DateTime(2024, 5, 1, 10, 42, 0)), Count(MetricIntervalTypes.Minutes, new DateTime(2024, 5, 1, 10, 41, 0))));
            // Both events are counted in the 10:00 hour bucket and in the bucket for the start of
            // their day.
            Assert.Equal((2, 2), (Count(MetricIntervalTypes.Hours, new DateTime(2024, 5, 1, 10, 0, 0)), Count(MetricIntervalTypes.Days, new DateTime(2024, 5, 1))));
        }

        /// <summary>
        /// GetUninitializedObject skips every constructor, so all fields start at their defaults
        /// and a test sets the ones the method reads.
        /// </summary>
        private static object WorkItem(string name) =>
            FormatterServices.GetUninitializedObject(typeof(Core).Assembly.GetType("Gallerel.Service.LoggingService.WorkItems." + name));

        private static object Call(object target, string method, params object[] args)
        {
            try
            {
                // Finds only non-public instance methods; the test methods target private logic.
                return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the invoked method's own exception, so Assert.Throws sees its real type
                // instead of TargetInvocationException.
                throw ex.InnerException;
            }
        }

        [Fact]
        public void LogDatabaseIsNotSplitBeforeItsDaysHaveElapsed()
        {
            var work = WorkItem("CreateDatabaseWorkItem");
            // The threshold is a private field, set by reflection because no constructor ran.
            work.GetType().GetField("daysToSplitDatabaseOn", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(work, 7);
            // The database started 5 minutes short of 7 days ago. The last slot is a by-reference
            // argument that Invoke copies back into this array.
            var args = new object[] { null, new LogDatabase { StartDate = DateTime.UtcNow.AddDays(-7).AddMinutes(5) }, "127.0.0.1", 0 };

            Assert.False((bool)Call(work, "CreateIfTimeExceeded", args));
            // The method wrote 6 back into the by-reference slot for a start 6 days and 23 hours
            // 55 minutes ago.
            Assert.Equal(6, args[3]);
        }

        [Fact]
        public void CleanUpWaitsForPausedWorkersUntilItsWindowEnds()
        {
            var clean = WorkItem("CleanArchiveDatabaseWorkItem");
            // The field is private to the base class, and GetField on the derived type does not
            // return a base class's private fields, so it is read from CleanDatabaseWorkItemBase.
            var hours = typeof(Core).Assembly.GetType("Gallerel.Service.LoggingService.WorkItems.CleanDatabaseWorkItemBase")
                .GetField("hours", BindingFlags.Instance | BindingFlags.NonPublic);

            // Starts from 23:00 on wait a flat hour.
            hours.SetValue(clean, 1);
            Assert.Equal(TimeSpan.FromHours(1), Call(clean, "GetMaxWaitTime", TimeSpan.FromHours(23.5)));

            // Earlier starts wait until the window of hours from the start ends, whatever the time is now:
            // a day's window from 22:00 has 22 to 46 hours left, and a window of no hours from 00:00 is over.
            hours.SetValue(clean, 24);
            // The result depends on the current time, so only its range is checked.
            Assert.InRange((TimeSpan)Call(clean, "GetMaxWaitTime", TimeSpan.FromHours(22)), TimeSpan.FromHours(22), TimeSpan.FromHours(46));
            hours.SetValue(clean, 0);
            // Call unwraps the invocation, so the TimeoutException type is seen directly.
            Assert.Throws<TimeoutException>(() => Call(clean, "GetMaxWaitTime", TimeSpan.Zero));
        }
    }
}
