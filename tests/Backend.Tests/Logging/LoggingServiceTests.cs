using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using Gallerel.BizTalk.Logging;
using Gallerel.Plugin.MessageEncoding.MIME;
using Gallerel.Service.LoggingService;
using Gallerel.Service.LoggingService.Contracts;
using Gallerel.Service.LoggingService.Helpers;
using Gallerel.Service.LoggingService.Models;
using Newtonsoft.Json.Linq;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Common.Assemblies;
using VALRITO.Libraries.Contracts.Formatters;
using VALRITO.Libraries.Contracts.Helpers;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log.MessageProcessing;
using VALRITO.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using Xunit;

namespace Backend.Tests.Logging
{
    using Core = Gallerel.Service.LoggingService.Core;

    /// <summary>A search field plug-in: the value after "expression=" in the body.</summary>
    public class KeyValuePlugin : ISearchFieldExpressionType
    {
        public Guid PluginGUID => new Guid("3F1C2B7E-0000-4000-8000-000000000001");
        public string Name => "Key value";
        public string Description => "value after key=";
        public int SearchFieldExpressionTypeId { get; set; }

        public string ExtractValueFromMessage(string expression, Stream stream)
        {
            var text = new StreamReader(stream).ReadToEnd();
            var start = text.IndexOf(expression + "=", StringComparison.Ordinal);
            if (start < 0) throw new InvalidDataException("no " + expression);
            return text.Substring(start + expression.Length + 1).Split(';')[0];
        }
    }

    public class LoggingServiceTests
    {
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=GallerelConfig;User ID=t;Password=t";

        private static IServiceSettings Settings() => new ExtendedServiceSettings { ServiceName = "LoggingTest", ConnectionString = ConnectionString, DefaultCacheTime = 5 };

        private static HttpStatusCode Get(string url, string apiKey, out string body, string json = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (apiKey != null) request.Headers["X-ApiKey"] = apiKey;
            if (json != null)
            {
                request.Method = "POST";
                request.ContentType = "application/json";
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
                body = null;
                return response.StatusCode;
            }
        }

        [Fact]
        public void ServiceApiAnswersIsAliveActionsAndExpressionTestsOverWebServiceHost()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var settings = Settings();
            var apiConnection = new ApiConnection("http://127.0.0.1:" + port + "/", Guid.NewGuid().ToString());
            var plugins = new ConcurrentBag<ProcessingPlugin>();
            var core = (Core)FormatterServices.GetUninitializedObject(typeof(Core));
            var api = new ServiceApi("1.0", ref apiConnection, "test", ref settings, core, ref plugins);
            var host = new WebServiceHost(typeof(ServiceApi), new Uri(apiConnection.Uri));
            host.Description.Behaviors.Add(new ServiceApiBehavior(() => api));
            var endpoint = host.AddServiceEndpoint(typeof(ILoggingService), new WebHttpBinding { ContentTypeMapper = new NewtonsoftJsonContentTypeMapper() }, "");
            endpoint.Behaviors.Add(new NewtonsoftJsonBehavior { DefaultOutgoingResponseFormat = WebMessageFormat.Json });
            host.Open();
            try
            {
                Assert.Equal(HttpStatusCode.OK, Get(apiConnection.Uri + "IsAlive", null, out var alive));
                Assert.Equal("true", alive);

                Assert.Equal(HttpStatusCode.Unauthorized, Get(apiConnection.Uri + "Actions?filter=", null, out _));
                Assert.Equal(HttpStatusCode.OK, Get(apiConnection.Uri + "Actions?filter=", apiConnection.XApiKey.ToString(), out var actions));
                Assert.Contains("SearchFieldExpressionTest", actions);
                Assert.Contains("Reindex", actions);

                // Expression type 1 tests and resolves from the context, with no plug-in.
                Assert.Equal(HttpStatusCode.OK, Get(apiConnection.Uri + "SearchFieldExpressionTest", apiConnection.XApiKey.ToString(), out var found,
                    "{\"SearchFieldExpressionTypeId\":1,\"Expression\":\"Sender\",\"Context\":{\"Sender\":\"Jane\"}}"));
                Assert.Equal("Jane", (string)JObject.Parse(found).SelectToken("$..Values[0]"));
                Assert.Equal(HttpStatusCode.OK, Get(apiConnection.Uri + "SearchFieldResolveExpressions", apiConnection.XApiKey.ToString(), out found,
                    "{\"SearchFieldExpressionTypeId\":1,\"ContextKeySelected\":\"Sender\",\"Context\":{\"Sender\":\"Jane\"}}"));
                Assert.Equal("Sender", (string)JObject.Parse(found).SelectToken("$..Expression"));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void PluginCheckerLoadsSearchFieldPluginsFromFolderAndReportsBrokenFiles()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid())).FullName;
            File.Copy(typeof(KeyValuePlugin).Assembly.Location, Path.Combine(folder, "Plugins.dll"));
            File.WriteAllText(Path.Combine(folder, "broken.dll"), "not an assembly");

            var errors = new List<PluginLoadingError>();
            var plugins = new SearchFieldPluginHelper("test", ConnectionString).GetPlugins<ISearchFieldExpressionType>(folder, errors);

            Assert.Contains(plugins, p => p.PluginGUID == new KeyValuePlugin().PluginGUID);
            Assert.Equal("broken.dll", Path.GetFileName(Assert.Single(errors).Filename));
        }

        [Fact]
        public void MimePluginsConvertMessages()
        {
            string Read(MemoryStream s) => new StreamReader(s).ReadToEnd();

            Assert.Equal("T3JkZXIgNDI=", Read(new Base64Encode().Convert(new MemoryStream(Encoding.UTF8.GetBytes("Order 42")), out var encoding)));
            Assert.Equal("Order 42", Read(new Base64Decode().Convert(new MemoryStream(Encoding.ASCII.GetBytes("T3Jk\r\nZXIgNDI=")), out encoding)));

            var mail = "From: a@example.com\r\nSubject: Order\r\nContent-Type: text/plain; charset=iso-8859-1\r\n\r\nK\u00f6p 42\r\n";
            Assert.Equal("K\u00f6p 42", Read(new MailToText().Convert(new MemoryStream(Encoding.GetEncoding("iso-8859-1").GetBytes(mail)), out encoding)).TrimEnd());
            Assert.Equal("iso-8859-1", encoding);

            // Input that is no single-part text mail comes back unchanged.
            Assert.Equal("plain", Read(new MailToText().Convert(new MemoryStream(Encoding.UTF8.GetBytes("plain")), out encoding)));
        }

        [Fact]
        public void BusinessLoggerWritesLogEventFile()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bizlog-" + Guid.NewGuid())).FullName;
            var logger = new BusinessLogger { OutputPath = folder, LogAgentValueId = 7, MessageTypeName = "Orders", Body = "Hello" };
            logger.AddContextValue("Sender", "Jane");
            logger.Write();

            var file = Assert.Single(Directory.GetFiles(folder, "LogEvent_*.json"));
            var json = JObject.Parse(File.ReadAllText(file));
            Assert.Equal(7, (int)json["LogAgentValueId"]);
            Assert.Equal("Orders", (string)json["OriginalMessageTypeName"]);
            Assert.Equal("SGVsbG8=", (string)json["Body"]);
            Assert.Equal("Jane", (string)json["Context"]["Sender"]);
        }

        private static SearchFieldExpression Expression(int searchFieldId, int typeId, string expression) =>
            new SearchFieldExpression { SearchFieldId = searchFieldId, Expression = expression, SearchFieldExpressionType = new SearchFieldExpressionType { SearchFieldExpressionTypeId = typeId } };

        [Fact]
        public void SearchFieldValuesComeFromContextAndPluginsByExpressionType()
        {
            var settings = Settings();
            var plugins = new ConcurrentBag<ProcessingPlugin> { new ProcessingPlugin { Plugin = new KeyValuePlugin(), SearchFieldExpressionType = new SearchFieldExpressionType { SearchFieldExpressionTypeId = 7 } } };
            var expressions = new List<SearchFieldExpression> { Expression(1, 1, "Sender"), Expression(2, 7, "order"), Expression(3, 9, "x") };
            var audit = new LogAuditHelper("test", "test");
            var values = new DefaultContextPropertyValues();
            var info = new StringBuilder();
            var warnings = new StringBuilder();
            var body = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes("order=42;customer=7")));
            var context = new Dictionary<string, object> { ["Sender"] = "Jane" };

            var found = new EventProcessingHelper(ref settings, "test", false).ExtractSearchFieldValuesFromPlugins(ref audit, new Dictionary<int, HashSet<string>>(),
                new EventToProcess(), ref values, plugins, expressions, body, context, info, warnings);

            Assert.Equal("Jane", found[1].Single());
            Assert.Equal("42", found[2].Single());
            Assert.False(found.ContainsKey(3));
            Assert.Contains("type 9", info.ToString());

            // A plug-in failure is a warning while processing, and thrown in an expression test.
            var failing = new List<SearchFieldExpression> { Expression(4, 7, "missing") };
            new EventProcessingHelper(ref settings, "test", false).ExtractSearchFieldValuesFromPlugins(ref audit, new Dictionary<int, HashSet<string>>(),
                new EventToProcess(), ref values, plugins, failing, body, context, info, warnings);
            Assert.Contains("no missing", warnings.ToString());
            Assert.Throws<PluginExtractException>(() => new EventProcessingHelper(ref settings, "test", true).ExtractSearchFieldValuesFromPlugins(ref audit,
                new Dictionary<int, HashSet<string>>(), new EventToProcess(), ref values, plugins, failing, body, context, info, warnings));
        }

        [Fact]
        public void EventsAreCountedPerEndPointAndMessageTypeInTimeBuckets()
        {
            var settings = Settings();
            var logPoints = new ConcurrentDictionary<KeyValuePair<int, int>, LogPoint>();
            var helper = new EventProcessingHelper(ref settings, "test", false, 10, new ConcurrentDictionary<int, IList<SearchField>>(), logPoints, new ConcurrentDictionary<string, int>());
            var audit = new LogAuditHelper("test", "test");
            var at = new DateTimeOffset(2024, 5, 1, 10, 42, 17, TimeSpan.Zero);

            helper.CountEvent(new EventToProcess { EndPointId = 3, MessageTypeId = 5, LogDateTime = at }, audit);
            helper.CountEvent(new EventToProcess { EndPointId = 3, MessageTypeId = 5, LogDateTime = at.AddSeconds(-30) }, audit);
            helper.CountEvent(new EventToProcess { MessageTypeId = 5, LogDateTime = at }, audit);

            var logPoint = Assert.Single(logPoints).Value;
            Assert.Equal(2, logPoint.Count);
            Assert.Equal(at.UtcDateTime, logPoint.LastSeen);
            var metric = logPoint.Metrics.Single();
            Assert.Equal(2, metric.MetricValues.Single(v => v.Key.Key == MetricIntervalTypes.Hours).Value.GetLongValue(metric));
            Assert.Equal(2, metric.MetricValues.Count(v => v.Key.Key == MetricIntervalTypes.Seconds));
        }

        private static object WorkItem(string name) =>
            FormatterServices.GetUninitializedObject(typeof(Core).Assembly.GetType("Gallerel.Service.LoggingService.WorkItems." + name));

        private static object Call(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        [Fact]
        public void LogDatabaseIsNotSplitBeforeItsDaysHaveElapsed()
        {
            var work = WorkItem("CreateDatabaseWorkItem");
            work.GetType().GetField("daysToSplitDatabaseOn", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(work, 7);
            var args = new object[] { null, new LogDatabase { StartDate = DateTime.UtcNow.AddDays(-7).AddMinutes(5) }, "127.0.0.1", 0 };

            Assert.False((bool)Call(work, "CreateIfTimeExceeded", args));
            Assert.Equal(6, args[3]);
        }

        [Fact]
        public void CleanUpWaitsForPausedWorkersUntilItsWindowEnds()
        {
            var clean = WorkItem("CleanArchiveDatabaseWorkItem");
            typeof(Core).Assembly.GetType("Gallerel.Service.LoggingService.WorkItems.CleanDatabaseWorkItemBase")
                .GetField("hours", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(clean, 1);

            // Starts from 23:00 on wait a flat hour.
            Assert.Equal(TimeSpan.FromHours(1), Call(clean, "GetMaxWaitTime", TimeSpan.FromHours(23.5)));

            var now = DateTime.Now.TimeOfDay;
            if (now < TimeSpan.FromHours(22))
                Assert.InRange((TimeSpan)Call(clean, "GetMaxWaitTime", now), TimeSpan.FromMinutes(59), TimeSpan.FromHours(1));
            if (now > TimeSpan.FromHours(1.1) && now < TimeSpan.FromHours(23))
                Assert.Throws<TimeoutException>(() => Call(clean, "GetMaxWaitTime", now - TimeSpan.FromHours(1.1)));
        }
    }
}
