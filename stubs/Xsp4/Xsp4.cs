// Stand-in for Mono's xsp4 web server. Debian's mono-xsp4 4.2 stops at start under Mono 6.8 (its
// TLS options refer to Mono.Security classes that Mono no longer has). This one takes the same
// command line for plain HTTP (--port PORT --root DIR [--address ADDR] [--nonstop]) and serves the
// ASP.NET application in DIR (Global.asax, Web.config, bin/) through System.Web's own runtime.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Xsp4
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(string name, string fallback)
            {
                var i = Array.IndexOf(args, name);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
            }

            var root = Path.GetFullPath(Arg("--root", "."));
            var prefix = $"http://{Arg("--address", "127.0.0.1")}:{Arg("--port", "8080")}/";
            var host = (ApplicationHostListener)ApplicationHost.CreateApplicationHost(typeof(ApplicationHostListener), "/", root);
            host.Start(prefix);
            Console.WriteLine($"Listening on {prefix}, root directory: {root}");

            if (args.Contains("--nonstop"))
                Thread.Sleep(Timeout.Infinite);
            Console.WriteLine("Hit Return to stop the server.");
            Console.ReadLine();
        }
    }

    /// <summary>
    /// Lives in the application's domain: takes each HTTP request and hands it to ASP.NET.
    /// </summary>
    public class ApplicationHostListener : MarshalByRefObject
    {
        private readonly HttpListener _listener = new HttpListener();

        public override object InitializeLifetimeService() => null;

        public void Start(string prefix)
        {
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        private void OnRequest(IAsyncResult result)
        {
            var context = _listener.EndGetContext(result);
            _listener.BeginGetContext(OnRequest, null);
            HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context));
        }
    }

    /// <summary>
    /// One request as ASP.NET reads it; the answer is buffered and sent whole at the end.
    /// </summary>
    internal class ListenerWorkerRequest : HttpWorkerRequest
    {
        private readonly HttpListenerRequest _request;
        private readonly HttpListenerResponse _response;
        private readonly MemoryStream _body = new MemoryStream();

        public ListenerWorkerRequest(HttpListenerContext context)
        {
            _request = context.Request;
            _response = context.Response;
        }

        public override string GetUriPath() => _request.Url.AbsolutePath;
        public override string GetQueryString() => _request.Url.Query.TrimStart('?');
        public override string GetRawUrl() => _request.RawUrl;
        public override string GetHttpVerbName() => _request.HttpMethod;
        public override string GetHttpVersion() => "HTTP/" + _request.ProtocolVersion;
        public override string GetRemoteAddress() => _request.RemoteEndPoint.Address.ToString();
        public override int GetRemotePort() => _request.RemoteEndPoint.Port;
        public override string GetLocalAddress() => _request.LocalEndPoint.Address.ToString();
        public override int GetLocalPort() => _request.LocalEndPoint.Port;
        public override string GetAppPath() => HttpRuntime.AppDomainAppVirtualPath;
        public override string GetAppPathTranslated() => HttpRuntime.AppDomainAppPath;
        public override string GetFilePath() => GetUriPath();
        public override string GetFilePathTranslated() => MapPath(GetFilePath());
        public override string MapPath(string virtualPath) => Path.Combine(HttpRuntime.AppDomainAppPath, virtualPath.TrimStart('/'));

        public override string GetKnownRequestHeader(int index) => _request.Headers[GetKnownRequestHeaderName(index)];
        public override string GetUnknownRequestHeader(string name) => _request.Headers[name];
        public override string[][] GetUnknownRequestHeaders() =>
            _request.Headers.AllKeys.Where(k => GetKnownRequestHeaderIndex(k) < 0).Select(k => new[] { k, _request.Headers[k] }).ToArray();

        public override bool IsEntireEntityBodyIsPreloaded() => false;
        public override int ReadEntityBody(byte[] buffer, int size) => ReadEntityBody(buffer, 0, size);
        public override int ReadEntityBody(byte[] buffer, int offset, int size) => _request.InputStream.Read(buffer, offset, size);

        public override void SendStatus(int statusCode, string statusDescription)
        {
            _response.StatusCode = statusCode;
            _response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value) => SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);

        public override void SendUnknownResponseHeader(string name, string value)
        {
            // Length and transfer are set by the listener when the buffered answer is sent.
            if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) || name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase) || name.Equals("Connection", StringComparison.OrdinalIgnoreCase))
                return;
            if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                _response.ContentType = value;
            else
                _response.AddHeader(name, value);
        }

        public override void SendResponseFromMemory(byte[] data, int length) => _body.Write(data, 0, length);

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
            {
                file.Position = offset;
                var data = new byte[length];
                SendResponseFromMemory(data, file.Read(data, 0, data.Length));
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length) => throw new NotSupportedException();

        public override void FlushResponse(bool finalFlush)
        {
        }

        public override void EndOfRequest()
        {
            _response.ContentLength64 = _body.Length;
            _body.WriteTo(_response.OutputStream);
            _response.Close();
        }
    }
}
