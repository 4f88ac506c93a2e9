/*
 * Tests the monitoring service: the start of Core against the SqlServerStandIn database and its
 * web host, a test alarm run through a recording plug-in, HTTP exchanges with agents, and internal
 * timing and notification logic reached through reflection. In the agent tests, an HttpListener on
 * a free local port runs its serving loop in Task.Run and records what it received. The client
 * call runs synchronously, and the test awaits the server task before asserting, so the recorded
 * values are complete. The listener is closed in a finally block, and the class shares the
 * WorkItemControllerCollection with the logging tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Gallerel.Service.MonitoringService;
using Gallerel.Service.MonitoringService.Helpers;
using Gallerel.Service.MonitoringService.Models;
using Gallerel.Service.MonitoringService.WorkItems;
using Newtonsoft.Json.Linq;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Plugins.Core.AlarmPlugin.Models;
using VALRITO.Libraries.Plugins.Core.Alarms;
using VALRITO.Libraries.Plugins.Core.Alarms.Interfaces;
using VALRITO.Libraries.Plugins.Core.Alarms.Models;
using VALRITO.Libraries.Service.Contracts;
using Xunit;

namespace Backend.Tests.Monitoring
{
    using Core = Gallerel.Service.MonitoringService.Core;

    [Collection(WorkItemControllerCollection.Name)]
    public class MonitoringServiceTests : IClassFixture<SqlServerStandIn>
    {
        private readonly SqlServerStandIn _sqlServer;

        public MonitoringServiceTests(SqlServerStandIn sqlServer)
        {
            _sqlServer = sqlServer;
        }

        // Nothing listens here: the jobs that take these settings run without a database.
        private static IServiceSettings Settings() => new ExtendedServiceSettings { ServiceName = "MonitoringTest", ConnectionString = "Data Source=127.0.0.1;Initial Catalog=None", DefaultCacheTime = 60 };

        /// <summary>
        /// Returns the status and body together. Unlike a bare GetResponse, it also reads the body
        /// of an error response so the test can inspect it. A WebException with no HTTP response
        /// still propagates.
        /// </summary>
        private static (HttpStatusCode Status, string Body) Get(string url, string apiKey, string json = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (apiKey != null) request.Headers["X-ApiKey"] = apiKey;
            if (json != null)
            {
                request.Method = "POST";
                request.ContentType = "application/json";
                using (var body = new StreamWriter(request.GetRequestStream())) body.Write(json);
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                    return (response.StatusCode, new StreamReader(response.GetResponseStream()).ReadToEnd());
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                return (response.StatusCode, new StreamReader(response.GetResponseStream()).ReadToEnd());
            }
        }

        [Fact]
        public void CoreStartsAgainstTheConfigurationDatabaseAndItsWebServiceHostAnswers()
        {
            // As 009's host builds them, on the stand-in.
            IServiceSettings settings = new ExtendedServiceSettings
            {
                ServiceName = "MonitoringTest",
                ConnectionString = _sqlServer.ConnectionString,
                DefaultCacheTime = 5,
                AlarmPlugins = new List<IAlarmPluginBase>(),
                CustomFieldPlugins = new List<VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.ICustomFieldPluginBase>()
            };
            ServiceProcess.Prepare();
            // Constructing Core starts the service and its web host; Stop in the finally block
            // shuts them down.
            var core = new Core(ref settings);
            try
            {
                // The endpoint is the configuration's; the key is the one the start saved.
                const string uri = "http://127.0.0.1:25395/Gallerel/MonitoringService/";
                var apiKey = _sqlServer.SavedApiKey("MonitoringService", uri);

                // IsAlive answers without a key.
                Assert.Equal(HttpStatusCode.OK, Get(uri + "IsAlive", null).Status);

                // Actions is refused without the X-ApiKey header.
                Assert.Equal(HttpStatusCode.Unauthorized, Get(uri + "Actions", null).Status);
                var actions = Get(uri + "Actions", apiKey);
                Assert.Equal(HttpStatusCode.OK, actions.Status);
                // SyncMonitorAgent is advertised as the contract takes it: a POST naming monitorAgentId.
                var sync = actions.Body.Substring(actions.Body.IndexOf("SyncMonitorAgent"));
                Assert.Contains("\"POST\"", sync);
                Assert.Contains("monitorAgentId", sync);
                Assert.Contains("ExecuteTest", actions.Body);

                // The agent is read from the configuration database; the licence check refused the
                // made-up key, so nothing monitors it.
                var synced = Get(uri + "SyncMonitorAgent", apiKey, "{\"monitorAgentId\":1,\"timeout\":1}");
                // Syncing is refused with BadRequest while monitoring has not started.
                Assert.Equal(HttpStatusCode.BadRequest, synced.Status);
                Assert.Equal("Monitoring has not started yet", (string)JObject.Parse(synced.Body).SelectToken("$..Error.Title"));
                // The error message names the agent that was read from the database.
                Assert.Contains("Deposco agent", (string)JObject.Parse(synced.Body).SelectToken("$..Error.Message"));
            }
            finally
            {
                core.Stop();
            }
        }

        /// <summary>
        /// Alarm plug-in that records the alarm given to ExecuteTestAlarm. ExecuteAlarm throws, so
        /// only the test path can succeed.
        /// </summary>
        private class RecordingPlugin : AlarmPluginDistribution
        {
            /// <summary>
            /// Holds the alarm object from the last test run, for an identity check.
            /// </summary>
            public AlarmObject Received;
            public override Guid PluginGUID => Guid.Empty;
            public override string Version => "1";
            public override string Name => "Recording";
            public override string Description => "";
            public override string Settings => "";
            public override string SettingsSchema => "";
            public override bool UsingStylesheet => false;
            public override LightStylesheet Stylesheet => null;
            public override string UpdateSettings(string settings) => settings;
            public override AlarmDistribution ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings) => throw new InvalidOperationException();

            public override AlarmDistribution ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings)
            {
                Received = alarm;
                // Returns one OK history entry whose LogText is the settings string passed in, so
                // the test can see which settings arrived.
                return new AlarmDistribution { History = new List<AlarmHistory> { new AlarmHistory { StatusCode = AlarmHistoryStatusCode.OK, LogText = settings } } };
            }
        }

        [Fact]
        public void ExecuteTestRunsTheAlarmPluginOnTheSampleErrorAlarm()
        {
            var plugin = new RecordingPlugin();
            // Builds the sample error alarm. The cast holds because Settings always returns
            // ExtendedServiceSettings.
            var sample = AlarmObjectHelper.GetErrorAlarm("Test", "Customer", "1.0", (ExtendedServiceSettings)Settings());

            // The alarm's Settings string is what reaches the plug-in.
            var result = DistributeAlarmHelper.TestAlarm(plugin, new Alarm { Settings = "to=ops" }, sample, null);

            // The plug-in receives the very sample object, not a copy.
            Assert.Same(sample, plugin.Received);
            Assert.Equal("to=ops", result.History.Single().LogText);
            // The sample alarm carries changed resources in both ERROR and WARNING status.
            var resources = sample.MonitorViews.SelectMany(mv => mv.ChangedResources).ToList();
            Assert.Contains(resources, r => r.StatusCode.Name == "ERROR");
            Assert.Contains(resources, r => r.StatusCode.Name == "WARNING");
        }

        [Fact]
        public async Task SourceSyncerAsksTheAgentForItsSourceAndSendsTheETagBack()
        {
            var url = "http://127.0.0.1:" + SqlServerStandIn.FreePort() + "/agent/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Filled by the server task and read only after serve has been awaited.
            var requests = new List<(string Path, string ApiKey, string IfNoneMatch)>();
            var serve = Task.Run(() =>
            {
                // Serves exactly two requests, then the task ends.
                for (var i = 0; i < 2; i++)
                {
                    var context = listener.GetContext();
                    requests.Add((context.Request.Url.AbsolutePath, context.Request.Headers["X-ApiKey"], context.Request.Headers["If-None-Match"]));
                    // When the request sends back the ETag, the server answers 304 with no body;
                    // otherwise it sends the ETag and a JSON body.
                    if (context.Request.Headers["If-None-Match"] == "\"v1\"") context.Response.StatusCode = 304;
                    else
                    {
                        context.Response.Headers["ETag"] = "\"v1\"";
                        var body = System.Text.Encoding.UTF8.GetBytes("{\"Version\":\"1\"}");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    // Closing the response sends it to the client.
                    context.Response.Close();
                }
            });
            try
            {
                var settings = Settings();
                var syncer = new SourceSyncer(30000, "test", ref settings, 7);
                // The URL has no trailing slash; the request path shows that the syncer appends
                // /source.
                var agent = new MonitorAgent { ServiceURL = url.TrimEnd('/'), AuthenticationEnabled = true, AuthenticationKey = "key-7", Timeout = 5 };

                var first = syncer.RequestSourceData(agent);
                // The second request carries the ETag returned by the first.
                var second = syncer.RequestSourceData(agent);
                // Both requests have been recorded once the server task completes.
                await serve;

                Assert.Equal("{\"Version\":\"1\"}", first.Result);
                Assert.Null(first.Exception);
                // A 304 response is reported through HttpStatusCode.
                Assert.Equal(HttpStatusCode.NotModified, second.HttpStatusCode);
                Assert.Equal(("/agent/source", "key-7"), (requests[0].Path, requests[0].ApiKey));
                // The first request sends no If-None-Match header.
                Assert.True(string.IsNullOrEmpty(requests[0].IfNoneMatch));
                Assert.Equal("\"v1\"", requests[1].IfNoneMatch);
            }
            finally
            {
                listener.Close();
            }
        }

        /// <summary>
        /// Unlike the logging tests' Call, this one does not unwrap TargetInvocationException.
        /// </summary>
        private static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);

        [Fact]
        public void RecurrenceResendsByTheIntervalOfTheStatusLastSent()
        {
            var settings = Settings();
            var syncer = new RecurrenceSyncer(ref settings, "test");
            // The last alarm was sent in CONNECTION_ERROR status; each status has its own resend
            // interval.
            var recurrence = new AlarmRecurrence
            {
                LastSentStatusCode = MonitorStatusCode.CONNECTION_ERROR,
                ErrorTimeInterval = new TimeInterval { Quantity = 1, Unit = TimeUnit.Minutes },
                ConnectionErrorTimeInterval = new TimeInterval { Quantity = 2, Unit = TimeUnit.Hours }
            };

            // The interval is chosen by LastSentStatusCode, so the two-hour connection-error
            // interval is returned, as the same instance.
            var interval = (TimeInterval)Call(syncer, "GetTimeInterval", recurrence);
            Assert.Same(recurrence.ConnectionErrorTimeInterval, interval);
            // Last sent two hours and one second ago, so a resend is due.
            Assert.True((bool)Call(syncer, "ResendIntervalDateCheck", interval, DateTime.UtcNow.AddHours(-2).AddSeconds(-1)));
            // Last sent 119 minutes ago, so the two-hour interval has not yet passed.
            Assert.False((bool)Call(syncer, "ResendIntervalDateCheck", interval, DateTime.UtcNow.AddMinutes(-119)));

            recurrence.LastSentStatusCode = MonitorStatusCode.ConfigurationNotValid;
            // A status with no interval of its own gives null.
            Assert.Null(Call(syncer, "GetTimeInterval", recurrence));
        }

        [Fact]
        public void PollingIntervalIsRaisedToTheMinimumPassed()
        {
            // With no minimum passed, 2 is raised to 5.
            Assert.Equal(5, SourceCoordinatorWorkerItem.CheckAndGetMinPollingInterval(2));
            // A value below the minimum passed is raised to that minimum, 10 to 30 here.
            Assert.Equal(30, SourceCoordinatorWorkerItem.CheckAndGetMinPollingInterval(10, 30));
            // A value above the minimum is kept unchanged.
            Assert.Equal(45, SourceCoordinatorWorkerItem.CheckAndGetMinPollingInterval(45, 30));
        }

        [Fact]
        public async Task ConfigurationBackupFetchesARelayAgentsExportAsASuccess()
        {
            var url = "http://127.0.0.1:" + SqlServerStandIn.FreePort() + "/relay/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Set by the server task and read after serve has been awaited.
            string path = null, apiKey = null, authorization = null;
            var serve = Task.Run(() =>
            {
                var context = listener.GetContext();
                (path, apiKey, authorization) = (context.Request.Url.AbsolutePath, context.Request.Headers["X-ApiKey"], context.Request.Headers["Authorization"]);
                var body = System.Text.Encoding.UTF8.GetBytes("{\"Version\":\"2\"}");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            try
            {
                // The key is a list of named parts: the AuthenticationKey part becomes the
                // X-ApiKey header, and the shared access parts produce the Authorization header.
                var agent = new MonitorAgent { ServiceURL = url, AuthenticationEnabled = true, Timeout = 5, AuthenticationKey = "SharedAccessKeyName=root;SharedAccessKey=secret;AuthenticationKey=key-9" };

                var data = MonitorAgentConfigurationBackupHelper.RequestMethodServiceBusRelay(agent);
                await serve;

                // The backup work item stores an export only when the status is OK.
                Assert.Equal(HttpStatusCode.OK, data.HttpStatusCode);
                Assert.Equal("{\"Version\":\"2\"}", data.Result);
                // The helper appends exportconfiguration to ServiceURL.
                Assert.Equal(("/relay/exportconfiguration", "key-9"), (path, apiKey));
                // The Authorization header carries a shared access signature built from the key
                // parts.
                Assert.StartsWith("SharedAccessSignature", authorization);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public async Task AutoHealingPostsTheAgentActionForTheResource()
        {
            var url = "http://127.0.0.1:" + SqlServerStandIn.FreePort() + "/agent/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            string request = null;
            var serve = Task.Run(() =>
            {
                var context = listener.GetContext();
                // Records the method, path, key header and body in one string, for the prefix and
                // content checks.
                request = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + context.Request.Headers["X-ApiKey"] + " " + new StreamReader(context.Request.InputStream).ReadToEnd();
                var body = System.Text.Encoding.UTF8.GetBytes("restarted");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            try
            {
                var resource = new Resource { Name = "Q1", Category = new Category { Name = "MSMQ Queue" } };
                var action = new VALRITO.Libraries.Models.Generic.Mustache.Actions.Action { Name = "Restart", Method = "POST" };
                // ExecuteAction is a private static method, so it is found by reflection and
                // invoked with a null target.
                var execute = typeof(AutoHealingsHelper).GetMethod("ExecuteAction", BindingFlags.NonPublic | BindingFlags.Static);

                // The connection manager holds the agent's base URL and key.
                var response = (ApiResponse)execute.Invoke(null, new object[] { resource, new ApiConnectionManager(url, "key-3"), action });
                await serve;

                Assert.Equal("restarted", response.Body);
                // The action is sent with its own method, to the base URL plus the action name,
                // with the key header.
                Assert.StartsWith("POST /agent/Restart key-3 ", request);
                // The JSON body names the resource and its category.
                Assert.Contains("\"resourceName\":\"Q1\"", request);
                Assert.Contains("\"categoryName\":\"MSMQ Queue\"", request);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void NotifierGivesAViewChangedWithoutAChangedResourceItsNewStatus()
        {
            var settings = Settings();
            var notifier = new Notifier("test", ref settings);
            // The notifier's private map of tracked views by id, changed in place by the method
            // under test.
            var tracked = (Dictionary<int, MonitorView>)typeof(Notifier).GetField("trackedMonitorViews", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(notifier);
            // View 4 is tracked with no alarms and no status set.
            tracked[4] = new MonitorView { MonitorViewId = 4, Alarms = new List<Alarm>() };

            // View 4 is reported as changed to ERROR with no changed resource.
            Call(notifier, "CheckChangedMonitorViews", new Dictionary<int, MonitorStatusCode> { [4] = MonitorStatusCode.ERROR });

            // The tracked view now holds the new status.
            Assert.Equal(MonitorStatusCode.ERROR, tracked[4].StatusCode);
        }

        [Fact]
        public void NotifierCountsAViewAsChangedWhenItsStatusMovedOrHasNoHistory()
        {
            var settings = Settings();
            var notifier = new Notifier("test", ref settings);
            var now = new Dictionary<int, MonitorStatusCode> { [1] = MonitorStatusCode.OK, [2] = MonitorStatusCode.ERROR, [3] = MonitorStatusCode.WARNING };
            // View 1 kept its status, view 2 moved, and view 3 has no previous entry.
            var old = new Dictionary<int, MonitorStatusCode> { [1] = MonitorStatusCode.OK, [2] = MonitorStatusCode.OK };

            // Only views whose status moved or that have no previous status are returned.
            var changed = (Dictionary<int, MonitorStatusCode>)Call(notifier, "GetChangedMonitorViews", now, old);

            // Sorted, because a dictionary's key order is not guaranteed.
            Assert.Equal(new[] { 2, 3 }, changed.Keys.OrderBy(k => k));
            // The returned value is the new status, not the old one.
            Assert.Equal(MonitorStatusCode.ERROR, changed[2]);
        }
    }
}
