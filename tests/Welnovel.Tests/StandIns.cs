using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Welnovel.Tests
{
    /// <summary>
    /// Starts the back-office replacement on a free local port, points ApiBaseUrl at it, and keeps
    /// what it writes to its console so that tests can read the requests it took; starts the Tally
    /// stand-in on localhost:9000, where TallyProgram asks.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        private readonly List<Process> _processes = new List<Process>();
        private readonly List<string> _webApiLines = new List<string>();

        public StandIns()
        {
            int port = FreePort();
            Start("WebApi", port, _webApiLines);
            Properties.Settings.Default["ApiBaseUrl"] = $"http://localhost:{port}/api/";
            TallyDataFolder = Path.Combine(Path.GetDirectoryName(Start("TallyServer", 9000, null)), "data");
        }

        public string TallyDataFolder { get; }

        /// <summary>
        /// The JSON bodies that the back office took on this path (for example "/api/Job/CreateNewLedger")
        /// and answered 200; waits a moment for at least so many to reach the console.
        /// </summary>
        public List<JObject> Requests(string path, int atLeast)
        {
            string prefix = $"POST {path} -> 200 ";
            for (int waited = 0; ; waited += 100)
            {
                List<JObject> found;
                lock (_webApiLines)
                    found = _webApiLines.Where(l => l.StartsWith(prefix)).Select(l => JObject.Parse(l.Substring(prefix.Length))).ToList();
                if (found.Count >= atLeast || waited > 5000) return found;
                Thread.Sleep(100);
            }
        }

        private string Start(string project, int port, List<string> lines)
        {
            // tests/Welnovel.Tests/bin/<Configuration>/net48 -> the stand-in built beside it.
            var testDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string configuration = testDir.Parent.Name;
            string root = testDir.Parent.Parent.Parent.Parent.Parent.FullName;
            string dll = Path.Combine(root, "stubs", project, "bin", configuration, "net10.0", project + ".dll");

            var process = new Process
            {
                StartInfo = new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://localhost:{port}")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            process.OutputDataReceived += (s, e) => { if (e.Data != null && lines != null) lock (lines) lines.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            _processes.Add(process);

            for (int waited = 0; ; waited += 200)
            {
                try
                {
                    using (new TcpClient("localhost", port)) return dll;
                }
                catch (SocketException) when (waited < 30000)
                {
                    Thread.Sleep(200);
                }
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            foreach (var process in _processes)
            {
                if (!process.HasExited) process.Kill();
                process.Dispose();
            }
        }
    }

    [CollectionDefinition("Stand-ins")]
    public class StandInsCollection : ICollectionFixture<StandIns> { }
}
