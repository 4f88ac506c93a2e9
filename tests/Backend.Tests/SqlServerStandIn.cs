using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The SQL Server stand-in (stubs/SqlServer, built with this project) with its data file, started
    /// on a free port for the tests that need a configuration database and killed after them; what it
    /// prints (every call it got) is kept.
    /// </summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        public SqlServerStandIn()
        {
            Port = FreePort();

            var app = typeof(SqlServerStandIn).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "SqlServerStandIn").Value;
            var dataFile = Path.Combine(Path.GetDirectoryName(app), "data.json");
            _process = new Process { StartInfo = new ProcessStartInfo("dotnet", $"\"{app}\" --port {Port} --DataFile \"{dataFile}\"") { UseShellExecute = false, RedirectStandardOutput = true } };
            var listening = new ManualResetEventSlim();
            _process.OutputDataReceived += (sender, e) =>
            {
                lock (_output) _output.AppendLine(e.Data);
                if (e.Data?.StartsWith("SQL Server stand-in on") == true) listening.Set();
            };
            _process.Start();
            _process.BeginOutputReadLine();
            if (!listening.Wait(TimeSpan.FromSeconds(60)))
            {
                Dispose();
                throw new InvalidOperationException("The SQL Server stand-in did not start: " + Output);
            }
        }

        public int Port { get; }

        /// <summary>A loopback port that nothing listens on when it is picked.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public string ConnectionString => "Data Source=127.0.0.1," + Port + ";Initial Catalog=GallerelConfig;User ID=gallerel;Password=change-me;Encrypt=False;Enlist=False";

        /// <summary>What the stand-in has printed so far: one line per call, with its parameter values.</summary>
        public string Output
        {
            get
            {
                lock (_output) return _output.ToString();
            }
        }

        /// <summary>
        /// The API key a service's start saved last in its artifact (the ProductArtifactsPath row it
        /// updates), found by the artifact's name and address.
        /// </summary>
        public string SavedApiKey(string artifact, string uri)
        {
            var saved = Regex.Matches(Output, "cnfg_SystemParameters_Update .*\"Name\":\"" + artifact + "\",\"Uri\":\"" + Regex.Escape(uri) + "\",\"XApiKey\":\"([^\"]+)\"");
            return saved.Count > 0 ? saved[saved.Count - 1].Groups[1].Value : null;
        }

        public void Dispose()
        {
            if (!_process.HasExited) _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
