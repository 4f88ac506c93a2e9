using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using App = Gallerel.MonitoringAgent.Deposco.App;

namespace Backend.Tests.Core.Deposco
{
    /// <summary>
    /// Starts the Deposco stand-in on 127.0.0.1 with orders aged relative to now, writes the agent's
    /// Settings.json pointing at it, and hosts the agent through its own Program and Startup.
    /// </summary>
    public sealed class DeposcoFixture : IDisposable
    {
        public const string ApiKey = "<API_KEY_GUID>";
        private readonly string _dataFile = Path.GetTempFileName();
        private readonly WebApplicationFactory<Program> _standIn;
        /// <summary>
        /// WebApplicationFactory builds its host only on first use of CreateClient or Services. The
        /// Settings.json written in the constructor is therefore in place before the agent starts.
        /// </summary>
        public readonly WebApplicationFactory<App.Program> Agent = new();

        public DeposcoFixture()
        {
            var now = DateTimeOffset.UtcNow;
            // ageHours moves createdDateTime into the past. A negative shipInHours puts
            // plannedShipDate in the past too, which here means it was due today.
            object Order(string number, string partner, string tenant, string status, double ageHours, double shipInHours) => new
            {
                number, type = "Sales Order", status, tradingPartner = partner, businessUnit = tenant,
                createdDateTime = now.AddHours(-ageHours), plannedShipDate = now.AddHours(shipInHours)
            };
            File.WriteAllText(_dataFile, JsonSerializer.Serialize(new
            {
                order = new[]
                {
                    Order("A-1", "ACME", "T1", "New", 120, -1),    // past every threshold, to ship today
                    Order("A-2", "ACME", "T1", "Shipped", 200, -1), // not new
                    Order("B-1", "BETA", "T1", "New", 0.2, 72),     // under every threshold, ships later
                    Order("C-1", "ACME", "T2", "New", 200, -1)      // another tenant
                }
            }));

            _standIn = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.UseSetting("DataFile", _dataFile).UseSetting("User", "agent").UseSetting("Password", "pw"));
            _standIn.UseKestrel(o => o.Listen(IPAddress.Loopback, 0));
            _standIn.StartServer();
            var address = _standIn.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();

            File.WriteAllText(App.Startup.GetSettingsFilePath(), JsonSerializer.Serialize(new
            {
                Environment = "Test",
                DeposcoBackgroundServiceRateInSeconds = 1,
                DeposcosConfigurations = new[]
                {
                    new
                    {
                        // With these spans, A-1 at 120 hours is past the 3-day error span for new
                        // orders, and B-1 at 0.2 hours is under the 1-day warning span. Only
                        // tenant T1 is monitored, which excludes C-1.
                        Name = "Deposco", Enabled = true, TenantCode = "T1", UserName = "agent", Password = "pw", APIBaseUri = address,
                        EnableNewSalesOrdersThresholdEvaluation = true, EnableSLAOrdersThresholdEvaluation = true,
                        NewSalesOrders = new { WarningTimeSpan = "1.00:00:00", ErrorTimeSpan = "3.00:00:00" },
                        SlaSalesOrders = new { WarningTimeSpan = "04:00:00", ErrorTimeSpan = "08:00:00" },
                        SpecificPartnerOrders = new object[0]
                    }
                }
            }));
        }

        /// <summary>
        /// Passing false gives a client without the key, for the authorisation test.
        /// </summary>
        public HttpClient Client(bool withKey = true)
        {
            var client = Agent.CreateClient();
            if (withKey)
            {
                client.DefaultRequestHeaders.Add("X-ApiKey", ApiKey);
            }
            return client;
        }

        /// <summary>
        /// Waits until the background service has read the stand-in's orders.
        /// </summary>
        public async Task WaitForRefresh()
        {
            // Polls every 100 ms up to 100 times, about ten seconds. It stops once the Deposco
            // entry exists and has at least one partner with orders to ship today. If time runs
            // out it returns silently and the caller's assertions fail instead.
            var holder = Agent.Services.GetRequiredService<App.DeposcoInternalHolder>();
            for (var i = 0; i < 100 && !(holder.Deposcos.TryGetValue("Deposco", out var d) && d.GetTradingPartnersNewSalesOrdersSlaTodayResponse().Count > 0); i++)
            {
                await Task.Delay(100);
            }
        }

        public void Dispose()
        {
            Agent.Dispose();
            _standIn.Dispose();
            File.Delete(_dataFile);
        }
    }

    public class DeposcoAgentTests : IClassFixture<DeposcoFixture>
    {
        /// <summary>
        /// These are the URL-encoded category names "Sales Orders - New" and "Sales Orders - New -
        /// SLA".
        /// </summary>
        private const string New = "Sales%20Orders%20-%20New", Sla = "Sales%20Orders%20-%20New%20-%20SLA";
        private readonly DeposcoFixture _fixture;
        private readonly HttpClient _client;

        public DeposcoAgentTests(DeposcoFixture fixture)
        {
            _fixture = fixture;
            _client = fixture.Client();
        }

        private async Task<JsonNode> Get(string url) => JsonNode.Parse(await _client.GetStringAsync(url));

        /// <summary>
        /// Reads the data of the first item in a collection answer. Every endpoint tested here
        /// returns its payload there.
        /// </summary>
        private static JsonNode Data(JsonNode collection) => collection["collection"]["items"][0]["data"];

        /// <summary>
        /// Turns each listed order into "number:statusCode" so one array comparison checks both.
        /// </summary>
        private static string[] Orders(JsonNode collection) => Data(collection)["order"].AsArray().Select(o => $"{o["number"]}:{o["statusCode"]}").ToArray();

        [Fact]
        public async Task IsAlive_needs_the_api_key()
        {
            Assert.Equal("true", await _client.GetStringAsync("api/IsAlive"));
            Assert.Equal(HttpStatusCode.Unauthorized, (await _fixture.Client(false).GetAsync("api/IsAlive")).StatusCode);
        }

        [Fact]
        public async Task Source_rates_partners_against_the_thresholds()
        {
            await _fixture.WaitForRefresh();
            // Each resource becomes "name/categoryId:statusCode", in the order the agent returns
            // them.
            var resources = (await Get("api/Source"))["resources"].AsArray().Select(r => $"{r["name"]}/{r["categoryId"]}:{r["statusCode"]}");

            // Error = 2, Success = 0; categories: 1 Deposco, 2 SLA, 3 new. BETA ships later, so it has no SLA resource.
            Assert.Equal(new[] { "Deposco/1:0", "ACME/3:2", "BETA/3:0", "ACME/2:2" }, resources);
        }

        [Fact]
        public async Task New_sales_orders_lists_only_orders_past_the_warning_time_span()
        {
            var acme = await Get($"api/newsalesorders?resourceName=ACME&categoryName={New}&applicationName=Deposco&page=1");
            // Only A-1 qualifies. A-2 is not New, C-1 belongs to tenant T2, and its status 2
            // (Error) follows from 120 hours being past the 3-day error span.
            Assert.Equal(new[] { "A-1:2" }, Orders(acme));
            // The first template data entry carries an HTML table with one cell per order number.
            Assert.Contains("<td>A-1</td>", acme["collection"]["template"]["data"][0].ToString());

            Assert.Empty(Orders(await Get($"api/newsalesorders?resourceName=BETA&categoryName={New}&applicationName=Deposco&page=1")));
        }

        [Fact]
        public async Task Sla_sales_orders_list_the_orders_to_ship_today()
        {
            await _fixture.WaitForRefresh();
            // A-1's planned ship date is an hour ago, so it counts for today and is 120 hours old
            // against the 8-hour error span. B-1 ships in 72 hours, so BETA lists nothing.
            Assert.Equal(new[] { "A-1:2" }, Orders(await Get($"api/slanewsalesorders?resourceName=ACME&categoryName={Sla}&applicationName=Deposco&page=1")));
            Assert.Empty(Orders(await Get($"api/slanewsalesorders?resourceName=BETA&categoryName={Sla}&applicationName=Deposco&page=1")));
        }

        [Fact]
        public async Task Get_sales_orders_goes_by_the_category()
        {
            await _fixture.WaitForRefresh();
            var sla = Data(await Get($"api/getSalesOrders?resourceName=ACME&categoryName={Sla}&applicationName=Deposco&page=1"));
            // The category picks which threshold pair is returned: the SLA spans (04:00:00) or the
            // new-order spans (1.00:00:00).
            Assert.Equal("04:00:00", sla["warningTimeSpan"].ToString());
            Assert.Equal("1.00:00:00", Data(await Get($"api/getSalesOrders?resourceName=ACME&categoryName={New}&applicationName=Deposco&page=1"))["warningTimeSpan"].ToString());
        }

        [Fact]
        public async Task Actions_are_filtered_by_name()
        {
            Assert.Equal(3, (await Get("api/actions"))["collection"]["items"].AsArray().Count);
            // The filter matches on the action's name and leaves one of the three actions.
            Assert.Equal("api/edit", Data(await Get("api/actions?filter=edit"))["name"].ToString());
        }

        [Fact]
        public async Task Diagnostics_download_is_a_zip()
        {
            var file = Data(await Get("api/diagnosticsdownload"));
            Assert.Equal("application/zip", file["contentType"].ToString());
            // A zip archive begins with the bytes "PK", so the first two decoded bytes of the
            // content show the format.
            Assert.Equal("PK", Encoding.ASCII.GetString(Convert.FromBase64String(file["content"].ToString()), 0, 2));
        }

        [Fact]
        public async Task Configuration_saved_back_unchanged_is_accepted()
        {
            var settings = Data(await Get("api/configuration"))["settings"].ToString();
            // The settings text is serialised again as a JSON string, so the body is one quoted
            // string and not an object.
            var saved = await _client.PutAsync("api/configuration", new StringContent(JsonSerializer.Serialize(settings), Encoding.UTF8, "application/json"));

            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
            Assert.Equal(settings, Data(JsonNode.Parse(await saved.Content.ReadAsStringAsync()))["settings"].ToString());
        }

        [Fact]
        public async Task Configuration_with_duplicate_names_is_refused()
        {
            var settings = "{\"DeposcosConfigurations\":[{\"Name\":\"X\"},{\"Name\":\"X\"}]}";
            // The duplicate check runs before anything is stored.
            var saved = await _client.PutAsync("api/saveconfiguration", new StringContent(JsonSerializer.Serialize(settings), Encoding.UTF8, "application/json"));

            Assert.Equal(HttpStatusCode.BadRequest, saved.StatusCode);
            Assert.Equal("INT-DUPLICATE-001", Data(JsonNode.Parse(await saved.Content.ReadAsStringAsync()))["code"].ToString());
            // The refused save left the fixture's configuration in place.
            Assert.Contains("\"Name\":\"Deposco\"", Data(await Get("api/configuration"))["settings"].ToString());
        }

        [Fact]
        public async Task Configuration_without_password_is_not_monitored()
        {
            var settings = Data(await Get("api/configuration"))["settings"].ToString();
            var incomplete = JsonNode.Parse(settings);
            // The copy keeps every field of the working entry, so the only differences are the
            // name and the emptied password.
            var entry = incomplete["DeposcosConfigurations"][0].DeepClone();
            entry["Name"] = "NoPassword";
            entry["Password"] = "";
            incomplete["DeposcosConfigurations"].AsArray().Add(entry);
            try
            {
                await _client.PutAsync("api/configuration", new StringContent(JsonSerializer.Serialize(incomplete.ToJsonString()), Encoding.UTF8, "application/json"));
                var services = _fixture.Agent.Services;
                var holder = services.GetRequiredService<App.DeposcoInternalHolder>();
                // The helper is called directly so the holder is rebuilt from the saved settings
                // now, instead of waiting for the background service.
                App.Helpers.DeposcoBackgroundServiceHelper.UpdateDeposcoHolderFromServiceSettings(services.GetRequiredService<Gallerel.Agent.Core.Services.ISettingsService<App.Models.Settings.SettingsModel>>(), holder, services.GetRequiredService<IHttpClientFactory>());

                Assert.True(holder.Deposcos.ContainsKey("Deposco"));
                Assert.False(holder.Deposcos.ContainsKey("NoPassword"));
            }
            finally
            {
                // Restores the original settings so later tests on the shared fixture see only the
                // Deposco entry.
                await _client.PutAsync("api/configuration", new StringContent(JsonSerializer.Serialize(settings), Encoding.UTF8, "application/json"));
            }
        }

        [Fact]
        public async Task Partner_threshold_saved_is_read_back_by_edit()
        {
            var edit = $"api/edit?resourceName=GAMMA&categoryName={New}&applicationName=Deposco";
            // GAMMA has no saved threshold yet. After the save below, it reads back as no longer
            // new.
            Assert.Equal("true", Data(await Get(edit))["isNew"].ToString());

            // data is itself JSON carried as a string inside the request body.
            var body = new { resourceName = "GAMMA", categoryName = "Sales Orders - New", applicationName = "Deposco", data = "{\"WarningTimeSpan\":\"02:00:00\",\"ErrorTimeSpan\":\"05:00:00\"}" };
            var saved = await _client.PostAsync("api/save", new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);

            var threshold = Data(await Get(edit));
            Assert.Equal("false", threshold["isNew"].ToString());
            Assert.Equal("02:00:00", threshold["warningTimeSpan"].ToString());
        }
    }
}
