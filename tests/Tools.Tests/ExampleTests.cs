using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tools.Tests
{
    /// <summary>
    /// The example program, run as the product's programs run (logging, error reports, PubNub need
    /// a program of their own): its rolling log file, its error reports to a loopback endpoint and
    /// the message it receives through the relay of the cloud stand-in.
    /// </summary>
    public class ExampleTests
    {
        /// <summary>
        /// The same upward search for Backend.sln as TestRoot.Repository.
        /// </summary>
        private static readonly string Repository = FindRepository();

        private static string FindRepository()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Backend.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }

        /// <summary>
        /// The port is free only at the moment of the probe. Another process may take it before the
        /// cloud service binds it.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static Process Start(string file, string arguments, Dictionary<string, string> environment = null)
        {
            var start = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var pair in environment ?? new Dictionary<string, string>())
            {
                start.EnvironmentVariables[pair.Key] = pair.Value;
            }
            return Process.Start(start);
        }

        [Fact]
        public async Task TheExampleLogsReportsErrorsWithinTheCapAndReceivesARelayedMessage()
        {
            var work = Path.Combine(Path.GetTempPath(), "example-" + Guid.NewGuid());
            Directory.CreateDirectory(work);
            var cloudPort = FreePort();
            var settings = Path.Combine(work, "cloud.json");
            File.WriteAllText(settings, $"{{\"Url\": \"http://127.0.0.1:{cloudPort}/\", \"DataFolder\": \"{Path.Combine(Repository, "stubs", "CloudService", "data")}\"}}");
            var reports = new List<JObject>();
            var rollbar = new HttpListener();
            // The example sends its error reports to this fixed port, so the listener must be
            // running before the example starts.
            rollbar.Prefixes.Add("http://127.0.0.1:8799/rollbar/");
            rollbar.Start();
            // Stores each report body as JSON. Closing the listener makes GetContext throw, which
            // ends the loop.
            var collecting = Task.Run(() =>
            {
                while (rollbar.IsListening)
                {
                    try
                    {
                        var context = rollbar.GetContext();
                        lock (reports) reports.Add(JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()));
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            });
            var cloud = Start("dotnet", $"\"{Path.Combine(Repository, "stubs", "CloudService", "bin", "Debug", "net10.0", "CloudService.dll")}\" \"{settings}\"");
            try
            {
                // Waits up to 200 × 100 ms = 20 s for the port. It stops early if the service has
                // already exited.
                for (var i = 0; i < 200 && !Connects(cloudPort) && !cloud.HasExited; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.True(Connects(cloudPort), "The cloud stand-in did not start: " + (cloud.HasExited ? cloud.StandardError.ReadToEnd() : ""));
                // PUBNUB_ORIGIN points the example's relay client at the local cloud service.
                var example = Start("mono", $"\"{Path.Combine(Repository, "007_ZenveViaCommonTools", "example", "bin", "Debug", "net48", "ToolsExample.exe")}\" \"{work}\"",
                    new Dictionary<string, string> { { "PUBNUB_ORIGIN", $"http://127.0.0.1:{cloudPort}/pubnub/" } });
                var output = new StringBuilder();
                string line;
                while ((line = example.StandardOutput.ReadLine()) != null)
                {
                    output.AppendLine(line);
                    // The publish comes only after the example reports it is waiting, with one
                    // more second of delay.
                    if (line.StartsWith("Waiting for a message"))
                    {
                        Thread.Sleep(1000);
                        using (var http = new HttpClient())
                        {
                            await http.PostAsync($"http://127.0.0.1:{cloudPort}/pubnub/publish?channel=example&uuid=test", new StringContent("{\"text\":\"hi\"}"));
                        }
                    }
                }
                // Output reaches its end when the example closes it. WaitForExit is still needed
                // before ExitCode can be read.
                example.WaitForExit(30000);

                Assert.Equal(0, example.ExitCode);
                Assert.Contains("Message: {\"text\":\"hi\"}", output.ToString());
                Assert.Contains(Directory.GetFiles(work, "*.log"), f => File.ReadAllText(f).Contains("Example started"));
                // Waits up to 5 s for 11 reports: 10 "Example error" reports and one Critical. The
                // extra 0.5 s lets any report beyond the cap arrive and fail the count.
                for (var i = 0; i < 50 && reports.Count < 11; i++)
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(500);
                lock (reports)
                {
                    Assert.Equal(10, reports.Count(r => ((string)r["data"]["Title"]).StartsWith("Example error")));
                    Assert.Single(reports, r => (string)r["data"]["Level"] == "Critical");
                    Assert.All(reports, r => Assert.Equal("example-uuid", (string)r["data"]["Person"]["Id"]));
                    Assert.All(reports, r => Assert.Equal("Shop", (string)r["data"]["Custom"]["shopName"]));
                }
            }
            finally
            {
                // Killed only if still running. Cleanup also closes the listener, which stops the
                // collecting task.
                if (!cloud.HasExited)
                {
                    cloud.Kill();
                }
                rollbar.Close();
                Directory.Delete(work, true);
            }
        }

        private static bool Connects(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
