/*
 * Tests the RabbitMQ management and CloudHub API managers against a local HttpListener that
 * answers a single request with a fixed status and body and records the raw URL and headers it
 * received. Each test starts a OneAnswerServer, points a connection manager at its Url, makes one
 * manager call, and then checks both what the server saw and what the manager returned. The
 * CloudHub tests swap the process-wide default proxy for the life of each test instance and put it
 * back in Dispose.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using VALRITO.Libraries.CloudHub;
using VALRITO.Libraries.CloudHub.Managers;
using VALRITO.Libraries.RabbitMQ.Utils.Managers;
using Xunit;

namespace Backend.Tests.Core.Api
{
    /// <summary>
    /// Answers one request on 127.0.0.1 with a fixed status and body, and keeps what was asked.
    /// </summary>
    internal sealed class OneAnswerServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// The port is picked while the field is initialised, before the constructor runs, so the
        /// constructor's prefix and the Url the tests build on always name the same port.
        /// </summary>
        public readonly string Url = "http://127.0.0.1:" + FreePort() + "/";
        public string RawUrl;
        public NameValueCollection Headers;

        public OneAnswerServer(int status, string body)
        {
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // The task is started but never awaited. It serves only the first request, so a second
            // call from the code under test gets no answer.
            Task.Run(async () =>
            {
                var context = await _listener.GetContextAsync();
                // These are stored before the response is written. Once the client under test has
                // its answer, the test can read them.
                RawUrl = context.Request.RawUrl;
                Headers = context.Request.Headers;
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                // The length is set before the body is written, so the response goes out with a
                // Content-Length and not chunked.
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            });
        }

        public static int FreePort()
        {
            // Port 0 makes the operating system choose a free loopback port. The probe is stopped
            // at once so that HttpListener, or nothing at all for the proxy, can use that number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose() => _listener.Close();
    }

    public class RabbitMQManagerTests
    {
        [Fact]
        public void GetQueue_EncodesVhost_SendsBasicAuth_AndMapsTheQueue()
        {
            // The vhost "/" must reach the server as %2f so that it stays a single path segment.
            // The base URL "api" has no trailing slash and still gives /api/queues.
            using var server = new OneAnswerServer(200, "{\"name\":\"orders\",\"vhost\":\"/\",\"durable\":true,\"messages\":3,\"head_message_timestamp\":1700000000,\"arguments\":{\"x-max-length\":10}}");
            var connection = new RabbitMQConnectionManager("guest", "guest", server.Url + "api");

            var queue = new RabbitMQManager(ref connection).GetQueue("/", "orders", out var response);

            // A null response means the call succeeded.
            Assert.Null(response);
            Assert.Equal("/api/queues/%2f/orders", server.RawUrl);
            Assert.Equal("Basic Z3Vlc3Q6Z3Vlc3Q=", server.Headers["Authorization"]);
            // MaxLength comes from the x-max-length argument (10). MessageTTL stays null because
            // the queue has no TTL argument.
            Assert.Equal(("orders", "/", true, 3, 10, (int?)null), (queue.Name, queue.VirtualHost, queue.Durable, queue.Messages, queue.MaxLength, queue.MessageTTL));
            // head_message_timestamp is read as Unix seconds in UTC to fill OldestMessageDateTime.
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), queue.OldestMessageDateTime);
        }

        [Fact]
        public void FailedCall_ReturnsNoModel_AndTheResponseWithStatusAndBody()
        {
            using var server = new OneAnswerServer(401, "{\"error\":\"not_authorised\"}");
            var connection = new RabbitMQConnectionManager("guest", "wrong", server.Url + "api/");

            var nodes = new RabbitMQManager(ref connection).GetNodes(out var response);

            // A 401 gives no model. The response still carries the status, the raw body and the
            // WebException that the request raised.
            Assert.Null(nodes);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Equal("{\"error\":\"not_authorised\"}", response.Body);
            Assert.IsType<WebException>(response.Exception);
        }
    }

    /// <summary>
    /// The Anypoint login address is fixed; a proxy that nobody answers makes every login fail
    /// here without leaving the machine, while 127.0.0.1 is reached directly.
    /// </summary>
    public class CloudHubTests : IDisposable
    {
        /// <summary>
        /// The proxy is saved per test instance, because xUnit builds a new CloudHubTests for each
        /// test, and Dispose restores it.
        /// </summary>
        private readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;

        /// <summary>
        /// The true argument bypasses the proxy for local addresses, so requests to the
        /// OneAnswerServer go direct. Nothing listens on the probed port, so requests through the
        /// proxy fail to connect.
        /// </summary>
        public CloudHubTests() => WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + OneAnswerServer.FreePort(), true);

        public void Dispose() => WebRequest.DefaultWebProxy = _proxy;

        [Fact]
        public void Deployments_PageToOffset_Headers_AndBasicAuthWithEnvironmentWhenLoginFails()
        {
            using var server = new OneAnswerServer(200, "{\"data\":[{\"deploymentId\":\"d1\",\"instances\":[]}],\"total\":51}");
            var connection = new CloudHubConnectionManager("user", "secret", "org-1", "env-1", server.Url + "cloudhub/api/v2/", "Production");

            // Page 3 of size 25 gives offset (3 - 1) * 25 = 50, which the RawUrl check below
            // expects.
            var deployments = new ApplicationsManager(ref connection).GetDeploymentsByApplicationName("orders-app", 25, 3, out var response);

            Assert.Null(response);
            Assert.Equal("d1", Assert.Single(deployments).deploymentId);
            Assert.Equal("/cloudhub/api/v2/applications/orders-app/deployments?limit=25&offset=50&orderByDate=DESC", server.RawUrl);
            Assert.Equal(("org-1", "env-1"), (server.Headers["X-ANYPNT-ORG-ID"], server.Headers["X-ANYPNT-ENV-ID"]));
            // Because the login fails, the manager falls back to Basic auth and writes the user
            // name as user@environment, here user@Production.
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("user@Production:secret")), server.Headers["Authorization"]);
        }

        [Fact]
        public void ConnectedApps_NeverFallBackToBasicAuth()
        {
            using var server = new OneAnswerServer(200, "[{\"domain\":\"orders-app\",\"status\":\"STARTED\"}]");
            // With useConnectedApps the header still starts with Bearer even though the login
            // could not succeed.
            var connection = new CloudHubConnectionManager("client", "secret", "org-1", "env-1", server.Url, useConnectedApps: true);

            var applications = new ApplicationsManager(ref connection).GetApplications(out _);

            Assert.Equal("STARTED", Assert.Single(applications).Status);
            Assert.StartsWith("Bearer", server.Headers["Authorization"]);
        }

        [Fact]
        public void Logs_OfAnUnknownApplication_GiveNoList()
        {
            using var server = new OneAnswerServer(404, "{\"message\":\"Application not found\"}");
            var connection = new CloudHubConnectionManager("user", "secret", "org-1", "env-1", server.Url);

            // The null and zero arguments are left out of the query, so only limit=100 remains.
            // The 404 answer gives a null list.
            var logs = new ApplicationsManager(ref connection).GetLogs("missing-app", null, null, 0, 0, null, 100, 0, true);

            Assert.Null(logs);
            Assert.Equal("/applications/missing-app/logs?limit=100", server.RawUrl);
        }
    }
}
