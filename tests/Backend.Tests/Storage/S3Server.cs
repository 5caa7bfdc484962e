using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Backend.Tests.Storage
{
    /// <summary>
    /// The S3 server of tests/s3 on 127.0.0.1:4569, the address the test host's settings name,
    /// with the buckets "models" and "other".
    /// </summary>
    public sealed class S3Server : IDisposable
    {
        public const int Port = 4569;
        private readonly Process process;
        /// <summary>
        /// The server's storage folder, removed in Dispose.
        /// </summary>
        private readonly string data = Directory.CreateTempSubdirectory("s3rver-").FullName;

        public S3Server()
        {
            var root = TestRoot.Repository;
            var start = new ProcessStartInfo("node")
            {
                ArgumentList = { Path.Combine(root, "tests", "s3", "server.js"), data, Port.ToString(), "models", "other" },
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            process = Process.Start(start);
            // Polls up to 100 × 100 ms = 10 s until the port accepts a connection. On success the
            // constructor returns from inside the loop.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // Reached only when the port never opened. The server's error output goes into the
            // message.
            throw new InvalidOperationException("The S3 server did not start: " + process.StandardError.ReadToEnd());
        }

        public void Dispose()
        {
            // Kill(true) also ends processes started by node.
            process.Kill(true);
            process.WaitForExit();
            Directory.Delete(data, true);
        }
    }

    /// <summary>
    /// One server is shared by all classes in the "S3" collection, since the port is fixed.
    /// </summary>
    [CollectionDefinition("S3")]
    public class S3Collection : ICollectionFixture<S3Server>
    {
    }
}
