/*
 * Drives the LDAP Web API in memory through its Startup and checks what callers get back: the
 * health answer, error documents for missing product key settings and unknown connections, the
 * licence refusal that comes before any batch runs, pass-through content in JSON answers, and the
 * raw-body path of the XML input formatter. Every test builds its own host through Client, which
 * changes only the two ProductKey values, so connections still come from the shipped settings.
 * Errors come back in the media type the request was posted in, and the response document uses a
 * namespace of its own, distinct from the request's.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Gallerel.LDAP.WebAPI;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests.Core.Ldap
{
    /// <summary>
    /// The LDAP Web API through its own Startup, with the appsettings.json and settings.json it ships.
    /// </summary>
    public class LdapWebApiTests
    {
        // The connection in the shipped settings.json.
        const string KnownConnection = "8f6d3c2a-5b1e-4c7d-9a0f-2e4b6c8d0a13";
        /// <summary>
        /// One batch that selects users under an OU and DC with subtree scope, in the XML form.
        /// JsonRequest is the same request in JSON, with the Select operation nested one level
        /// deeper under Operations.
        /// </summary>
        const string XmlRequest = "<ns0:LDAP xmlns:ns0=\"http://galdavia.se/BizTalk/Adapters/LDAP/Request/1.0\"><Batches><Batch><User><With OU=\"OU=Users\" DC=\"DC=example,DC=com\" searchScope=\"Subtree\"/><Operations><Select/></Operations></User></Batch></Batches></ns0:LDAP>";
        const string JsonRequest = "{\"Batches\":[{\"User\":{\"With\":{\"OU\":\"OU=Users\",\"DC\":\"DC=example,DC=com\",\"searchScope\":\"Subtree\"},\"Operations\":{\"Operations\":{\"Select\":null}}}}]}";

        /// <summary>
        /// A null argument becomes an empty string, and the tests show that an empty pair is
        /// treated as missing settings. So Client() always runs without a product key, while the
        /// tests that pass a pair get past that check.
        /// </summary>
        static HttpClient Client(string customerName = null, string key = null) =>
            new WebApplicationFactory<Startup>().WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ProductKey:CustomerName"] = customerName ?? "",
                ["ProductKey:Key"] = key ?? ""
            }))).CreateClient();

        static Task<HttpResponseMessage> Post(HttpClient client, string path, string body, string contentType) =>
            client.PostAsync(path, new StringContent(body, Encoding.UTF8, contentType));

        [Fact]
        public async Task Health_ReportsAliveWithTheShippedConnection()
        {
            var health = JObject.Parse(await Client().GetStringAsync("api/Health"));

            Assert.True((bool)health["isAlive"]);
            Assert.True((bool)health["hasConnections"]);
        }

        [Fact]
        public async Task Execute_WithoutProductKeySettings_AnswersErrorDocument()
        {
            var response = await Post(Client(), $"api/Execute?connectionId={KnownConnection}", JsonRequest, "application/json");

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("No ProductKey settings found in appsettings.json", (string)JObject.Parse(await response.Content.ReadAsStringAsync())["Message"]);
        }

        [Fact]
        public async Task Execute_UnknownConnection_IsNamedInTheError()
        {
            var response = await Post(Client("Example", "made-up"), "api/Execute?connectionId=00000000-0000-0000-0000-000000000001", XmlRequest, "application/xml");

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Equal("application/xml", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("No LDAP settings found for connectionId:00000000-0000-0000-0000-000000000001 in settings.json", XElement.Parse(await response.Content.ReadAsStringAsync()).Value);
        }

        [Fact]
        public async Task LicenceCheck_RefusesMadeUpKey_BeforeAnyBatchRuns()
        {
            // ReturnResponseOnExceptions makes the API answer with a response document instead of
            // an error. The guid on Batches must come back unchanged on the response's Batches
            // element.
            var body = XmlRequest.Replace("<Batches>", "<Batches guid=\"11111111-2222-3333-4444-555555555555\">").Replace("ns0:LDAP xmlns", "ns0:LDAP ReturnResponseOnExceptions=\"true\" xmlns");

            var response = await Post(Client("Example", "made-up"), $"api/Execute?connectionId={KnownConnection}", body, "application/xml");
            var ns = XNamespace.Get("http://vendor.example/BizTalk/Adapters/LDAP/Response/1.0");
            var batches = XElement.Parse(await response.Content.ReadAsStringAsync()).Element(ns + "Batches");

            Assert.Equal("11111111-2222-3333-4444-555555555555", (string)batches.Attribute("guid"));
            // No Batch element means the made-up key stopped processing before the first batch;
            // the reason sits only in the Summary.
            Assert.Empty(batches.Elements(ns + "Batch"));
            Assert.Equal("Invalid product key", (string)batches.Element(ns + "Summary").Element(ns + "LicenseInformation"));
            Assert.Equal("Failed", (string)batches.Element(ns + "Summary").Element(ns + "ReturnStatus"));
        }

        [Fact]
        public async Task JsonAnswer_CarriesThePassThruContentOnce()
        {
            // Both properties are spliced in ahead of Batches. With ReturnResponseOnExceptions
            // set, the made-up key still yields an answer, and that answer must keep the caller's
            // PassThruContent at the same path.
            var body = JsonRequest.Replace("{\"Batches\"", "{\"ReturnResponseOnExceptions\":true,\"PassThruContent\":{\"Order\":{\"Id\":\"42\"}},\"Batches\"");

            var response = await Post(Client("Example", "made-up"), $"api/Execute?connectionId={KnownConnection}", body, "application/json");
            var answer = JObject.Parse(await response.Content.ReadAsStringAsync());

            Assert.Equal("42", (string)answer.SelectToken("PassThruContent.Order.Id"));
        }

        [Fact]
        public async Task XmlInputFormatter_PassesTheRawBodyToTheRequestReader()
        {
            // ExecuteXml is routed without the api prefix. The text/xml body reaches the request
            // reader unparsed, so the XML parser's own message comes back inside an XML error
            // document.
            var response = await Post(Client("Example", "made-up"), $"ExecuteXml?connectionId={KnownConnection}", "not xml", "text/xml");

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.StartsWith("Data at the root level is invalid", XElement.Parse(await response.Content.ReadAsStringAsync()).Value);
        }
    }
}
