/*
 * Runs the log API's Web API routes in memory and checks event validation, logging, batch handling
 * and the enum lists, plus the context-property filter inside the internal LogHelper. The
 * constructor registers the routes on an HttpServer that the HttpClient calls directly. The
 * SqlServerStandIn class fixture supplies the configuration connection string and records in its
 * Output the SQL the controllers send. Send parses every answer as JSON, so routes with other
 * content types are read through _client directly.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Web.Http;
using Gallerel.LogApi;
using Gallerel.LogApiHost;
using Newtonsoft.Json.Linq;
using VALRITO.Libraries.Model.Config.SystemParameters;
using Xunit;

namespace Backend.Tests.LogApi
{
    public class LogApiRoutesTests : IDisposable, IClassFixture<SqlServerStandIn>
    {
        private const string ValidEvent = "{\"LogAgentValueId\":42,\"LogDateTime\":\"2024-05-01T10:00:00Z\",\"EndPointName\":\"INT101\",\"EndPointDirection\":0,\"EndPointTypeId\":1,\"EventNumber\":7}";
        /// <summary>
        /// This event lacks LogDateTime and gives EndPointDirection, EndPointTypeId and
        /// EventDirection values the validator refuses, so it yields exactly four errors.
        /// </summary>
        private const string InvalidEvent = "{\"LogAgentValueId\":42,\"EndPointDirection\":5,\"EndPointTypeId\":9,\"EventDirection\":3,\"EventNumber\":8}";

        private readonly HttpClient _client;
        private readonly SqlServerStandIn _sqlServer;

        public LogApiRoutesTests(SqlServerStandIn sqlServer)
        {
            // The controllers read the connection string as the Web.config gives it, here the
            // stand-in's; Mono lets the test domain add it.
            _sqlServer = sqlServer;
            // The connection string collection is process-wide and the constructor runs for every
            // test, so the string is added only the first time.
            if (ConfigurationManager.ConnectionStrings["GallerelConfigDatabase"] == null)
                ConfigurationManager.ConnectionStrings.Add(new ConnectionStringSettings("GallerelConfigDatabase", sqlServer.ConnectionString));

            var httpConfiguration = new HttpConfiguration();
            WebApiApplication.Register(httpConfiguration);
            // The trailing slash on the base address lets relative paths such as LogEvent/Validate
            // resolve under api/.
            _client = new HttpClient(new HttpServer(httpConfiguration)) { BaseAddress = new Uri("http://127.0.0.1/api/") };
        }

        public void Dispose() => _client.Dispose();

        private (HttpStatusCode Status, JToken Body) Send(string path, string json = null)
        {
            // A null json means GET, and the blocking .Result calls keep the tests synchronous.
            var response = json == null
                ? _client.GetAsync(path).Result
                : _client.PostAsync(path, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            return (response.StatusCode, JToken.Parse(response.Content.ReadAsStringAsync().Result));
        }

        [Fact]
        public void ValidEventIsValidated()
        {
            var (status, body) = Send("LogEvent/Validate", ValidEvent);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(0, (int)body["Status"]);
            Assert.Equal(7, (int)body["EventNumber"]);
        }

        [Fact]
        public void InvalidEventGetsOneErrorPerBadField()
        {
            var (status, body) = Send("LogEvent/Validate", InvalidEvent);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal(1, (int)body["Status"]);
            // ErrorMessage is itself a JSON array held in a string, so it is parsed a second time.
            // The titles come in the validator's own order, not in the order of the fields in the
            // request.
            var titles = JArray.Parse((string)body["ErrorMessage"]).Select(e => (string)e["Title"]);
            Assert.Equal(new[] { "LogDateTime", "EndPointDirection", "EventDirection", "EndPointTypeId" }, titles);
        }

        [Fact]
        public void BatchWithOneBadEventIsRefused()
        {
            var (status, body) = Send("LogEvent/Batch/Validate", "[" + ValidEvent + "," + InvalidEvent + "]");
            Assert.Equal(HttpStatusCode.BadRequest, status);
            // Each event gets its own receipt in request order, and one refused event is enough to
            // turn the whole batch into a 400.
            Assert.Equal(new[] { 0, 1 }, body.Select(r => (int)r["Status"]));
        }

        [Fact]
        public void EventIsLoggedToTheDatabaseAndAnsweredWithItsReceipt()
        {
            var (status, receipt) = Send("LogEvent", "{\"LogAgentValueId\":42,\"EndPointName\":\"INT101: Receive Hello World Log Events\",\"EndPointUri\":\"/tmp/in\",\"EndPointDirection\":0,\"EndPointTypeId\":1,"
                + "\"OriginalMessageTypeName\":\"Hello.World.File/1.0\",\"LogDateTime\":\"2026-12-14T10:00:00Z\",\"EventNumber\":9,\"LogText\":\"File OK\",\"Context\":{\"Filename\":\"HelloWorld.json\"}}");

            // The receipt carries the event id the log database gave (the stand-in's) after the
            // log agent was looked up by its value id and the event written.
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal((0, 9), ((int)receipt["Status"], (int)receipt["EventNumber"]));
            Assert.Equal("6f1b2c3d-0000-4000-8000-00000000e001", (string)receipt["EventId"]);
            // The log agent lookup by value id and the event insert both reach the database, with
            // the request's values bound as parameters.
            Assert.Contains("cnfg_LogAgents_SelectByValueId @logAgentValueId=42 ", _sqlServer.Output);
            Assert.Matches("Log_Events_Insert .* @agentSourceId=42 @EventNumber=9 @logText='File OK'", _sqlServer.Output);
        }

        [Fact]
        public void InvalidEventsAreRefusedWithTheirReceiptsBeforeLogging()
        {
            // Both single-event routes answer a refused event with 400 and its receipt. The batch
            // route does the same, with one receipt per event.
            foreach (var path in new[] { "LogEvent", "LogEvent/LogEvent" })
            {
                var (status, body) = Send(path, InvalidEvent);
                Assert.Equal(HttpStatusCode.BadRequest, status);
                Assert.Equal(8, (int)body["EventNumber"]);
            }

            var (batchStatus, receipts) = Send("LogEvent/Batch", "[" + InvalidEvent + "]");
            Assert.Equal(HttpStatusCode.BadRequest, batchStatus);
            Assert.Equal(8, (int)receipts.Single()["EventNumber"]);
        }

        [Fact]
        public void BodyThatIsNoListIsAnsweredWithItsJsonError()
        {
            // A single object where a list is expected is a server error, reported as a
            // one-element array carrying the JSON error text.
            var (status, body) = Send("LogEvent/Batch", ValidEvent);
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.StartsWith("Log Event was not formatted as a valid JSON", (string)body.Single()["ErrorMessage"]);
        }

        [Fact]
        public void EnumListsNameTheirValues()
        {
            Assert.Equal("[{\"EndPointTypeId\":1,\"EnumName\":\"File\"},{\"EndPointTypeId\":2,\"EnumName\":\"AzureFunction\"}]", Send("LogEvent/EndPointTypes").Body.ToString(Newtonsoft.Json.Formatting.None));
            Assert.Contains(Send("LogEvent/EndPointDirection").Body, d => (string)d["EnumName"] == "Outgoing" && (int)d["EndPointDirection"] == 1);
            var eventDirections = Send("LogEvent/EventDirection").Body;
            // The event direction list has eleven entries and the first one has a null value, so
            // Sent is at index 1.
            Assert.Equal(11, eventDirections.Count());
            Assert.Equal(JTokenType.Null, eventDirections[0]["EventDirection"].Type);
            Assert.Equal("Sent", (string)eventDirections[1]["EnumName"]);
        }

        [Fact]
        public void IsAliveAndVersionAnswer()
        {
            Assert.True((bool)Send("IsAlive").Body);
            // Version answers application/text, which Send could not parse as JSON.
            var version = _client.GetAsync("Information/Version").Result;
            Assert.Equal(HttpStatusCode.OK, version.StatusCode);
            Assert.Equal("application/text", version.Content.Headers.ContentType.MediaType);
        }

        [Fact]
        public void ContextPropertiesMatchingEnabledFiltersAreRemoved()
        {
            var helperType = typeof(LogApiServiceApi).Assembly.GetType("Gallerel.LogApi.LogHelper");
            // LogHelper and its constructor are not public, so both are reached through
            // reflection, with a connection string and a user.
            var helper = Activator.CreateInstance(helperType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { "Data Source=127.0.0.1", "user" }, null);
            var remove = helperType.GetMethod("RemoveContextProperties", BindingFlags.NonPublic | BindingFlags.Instance);
            var filters = new ContextPropertiesFilters
            {
                Enabled = true,
                Filters = { new ContextPropertiesFilter { RegExFilter = "password", Enabled = true }, new ContextPropertiesFilter { RegExFilter = "^File", Enabled = false } }
            };
            var context = new Dictionary<string, string> { { "Password", "a" }, { "DbPassword2", "b" }, { "Filename", "c" }, { "CorrelationId", "d" } };

            // The enabled password filter removes Password and DbPassword2, which shows the match
            // is case-insensitive and not anchored. The disabled ^File filter leaves Filename in
            // place.
            Assert.True((bool)remove.Invoke(helper, new object[] { filters, context }));
            Assert.Equal(new[] { "Filename", "CorrelationId" }, context.Keys);

            filters.Enabled = false;
            // Once the whole filter set is disabled, nothing is removed and the method returns
            // false.
            Assert.False((bool)remove.Invoke(helper, new object[] { filters, context }));
            Assert.Equal(2, context.Count);
        }
    }
}
