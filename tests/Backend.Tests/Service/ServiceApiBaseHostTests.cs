/*
 * Starts a real WCF web host on a loopback address for a minimal ServiceApiBase subclass and calls
 * it over HTTP to check the API key requirement, ETag-based conditional responses and the
 * diagnostics log search. Open builds the settings, connection and host in one place and hands the
 * connection back to the test. Get turns error responses into a status and ETag instead of an
 * exception, so tests can assert on 401 and 304. Each test closes the host in finally, so the
 * listener is released even when an assertion fails.
 */
using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Web;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Contracts.Formatters;
using VALRITO.Libraries.Contracts.Helpers;
using VALRITO.Libraries.Contracts.ServiceContracts;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;
using VALRITO.Libraries.Service;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests.Service
{
    public class ServiceApiBaseHostTests
    {
        /// <summary>
        /// Only the abstract members are overridden, each answering not implemented; the endpoints
        /// the tests call come from the base class.
        /// </summary>
        private class TestApi : ServiceApiBase
        {
            public TestApi(ref ApiConnection apiConnection, ref IServiceSettings settings)
                : base("1.2.3", ref apiConnection, "test", ref settings, typeof(TestApi))
            {
            }

            public override ApiCollection Actions(string filter = "") => Response_NotImplemented();
            public override ApiCollection Configuration() => Response_NotImplemented();
            public override ApiCollection SaveConfiguration(string configuration) => Response_NotImplemented();
        }

        /// <summary>
        /// HttpWebRequest throws WebException for non-success codes such as 401 and 304; the filter
        /// catches only exceptions that carry an HTTP response, so a failure with no response at
        /// all still throws.
        /// </summary>
        private static (HttpStatusCode Status, string ETag) Get(string url, string apiKey, string etag = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            // A null key leaves the header out, which the first test uses to get Unauthorized.
            if (apiKey != null) request.Headers["X-ApiKey"] = apiKey;
            if (etag != null) request.Headers["If-None-Match"] = etag;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                    return (response.StatusCode, response.Headers["ETag"]);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                return (response.StatusCode, response.Headers["ETag"]);
            }
        }

        /// <summary>
        /// The single api instance is returned by the behavior's factory, so every request runs
        /// against the connection and settings built here.
        /// </summary>
        private static WebServiceHost Open(out ApiConnection apiConnection)
        {
            IServiceSettings settings = new ServiceSettings { ServiceName = "ApiTest", DefaultCacheTime = 60 };
            // Each call makes a new GUID key, which the test reads back through apiConnection.
            apiConnection = new ApiConnection("http://127.0.0.1:" + SqlServerStandIn.FreePort() + "/", Guid.NewGuid().ToString());
            var api = new TestApi(ref apiConnection, ref settings);
            var host = new WebServiceHost(typeof(TestApi), new Uri(apiConnection.Uri));
            host.Description.Behaviors.Add(new ServiceApiBehavior(() => api));
            // The empty relative address binds the contract at the base URI, so operations are
            // reached as Uri plus the operation name.
            var endpoint = host.AddServiceEndpoint(typeof(IBaseContract), new WebHttpBinding { ContentTypeMapper = new NewtonsoftJsonContentTypeMapper() }, "");
            endpoint.Behaviors.Add(new NewtonsoftJsonBehavior { DefaultOutgoingResponseFormat = WebMessageFormat.Json });
            host.Open();
            return host;
        }

        [Fact]
        public void InformationAnswersByApiKeyAndETag()
        {
            var host = Open(out var apiConnection);
            try
            {
                var url = apiConnection.Uri + "Information";
                Assert.Equal(HttpStatusCode.Unauthorized, Get(url, null).Status);

                // The key is sent upper-cased while Guid.ToString yields lower case, so OK here
                // shows the key check ignores case.
                var ok = Get(url, apiConnection.XApiKey.ToString().ToUpperInvariant());
                Assert.Equal(HttpStatusCode.OK, ok.Status);
                Assert.False(string.IsNullOrEmpty(ok.ETag));

                // Sending the ETag from the OK response in If-None-Match must give 304
                // NotModified.
                Assert.Equal(HttpStatusCode.NotModified, Get(url, apiConnection.XApiKey.ToString(), ok.ETag).Status);
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void DiagnosticsSearchFindsTheFilterWithinAMessage()
        {
            // The service's log file, one JSON line an event, read from the working folder.
            var order = new Random().Next(100000, 999999).ToString();
            // created records whether this test made the log file, so finally deletes it only then
            // and leaves a log that already existed in place.
            var created = !File.Exists("diagnostic.log.json");
            File.AppendAllText("diagnostic.log.json", JsonConvert.SerializeObject(new { date = DateTime.Now, level = "INFO", message = "Order " + order + " shipped" }) + Environment.NewLine);
            var host = Open(out var apiConnection);
            try
            {
                var client = new WebClient();
                client.Headers["X-ApiKey"] = apiConnection.XApiKey.ToString();
                // The order number is the filter; Assert.Single then requires exactly one message
                // anywhere in the response to contain it.
                var found = JObject.Parse(client.DownloadString(apiConnection.Uri + "DiagnosticsSearch?page=1&numberOfItems=25&level=-1&fromDate=&toDate=&filter=" + order));

                Assert.Equal("Order " + order + " shipped", (string)Assert.Single(found.SelectTokens("$..message")));
            }
            finally
            {
                host.Close();
                if (created) File.Delete("diagnostic.log.json");
            }
        }
    }
}
