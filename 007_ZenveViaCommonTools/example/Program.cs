using System;
using System.IO;
using System.Threading;
using Serilog;
using ZenveVia.Common.Tools;
using ZenveVia.Common.Tools.Logging;

namespace ToolsExample
{
    /// <summary>
    /// Uses the utility library as a program of the product would: names the product and its
    /// folders, sets up logging (a rolling file, and error reports to the Rollbar stand-in), runs a
    /// program and reads its output, and listens on a PubNub channel through the relay of
    /// stubs/CloudService (at PUBNUB_ORIGIN) for one message.
    /// Usage: mono ToolsExample.exe [log folder]
    /// </summary>
    public static class Program
    {
        private class Listener : PubnubBase
        {
            public readonly ManualResetEventSlim Received = new ManualResetEventSlim();

            public Listener() : base("example-subscribe-key", "example-" + Guid.NewGuid())
            {
            }

            public void Listen(string channel) => Run(channel);

            protected override void OnMessageCallback(object message)
            {
                Console.WriteLine($"Message: {((PubnubApi.PNMessageResult<object>)message).Message}");
                Received.Set();
            }
        }

        public static int Main(string[] args)
        {
            var logFolder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "ToolsExample");
            Console.WriteLine($"Product: {ProductNameProvider.Instanse.Name}, data folder: {"".ToProgramDataPath()}");

            Logger.ConfigureLocal(true, "1.0.0", Path.Combine(logFolder, "example.log"));
            Log.Information("Example started");
            Console.WriteLine($"Logging to {Logger.LogDirectory}");

            var run = new ExeRunner().Run("/bin/echo", new[] { "hello", "from", "echo" }, TimeSpan.FromSeconds(10));
            Console.WriteLine($"echo said: {string.Join(" ", run.Value)} after {ZenveVia.Common.Tools.TimeSpanExtensions.ToHumanReadableString(TimeSpan.FromMilliseconds(1500))}");

            Logger.ConfigureRemote("example-token", Logger.Mode.Staging, "example-uuid", "customer-1", "Customer", "Shop", "1.0.0", null);
            // The same error twelve times: the sink reports it ten times an hour at most.
            for (var i = 1; i <= 12; i++)
            {
                Log.Error("Example error {Number}", i);
            }
            // A fatal report is waited for.
            Log.Fatal("Example finished reporting");

            var listener = new Listener();
            listener.Listen("example");
            Console.WriteLine("Waiting for a message on channel example");
            var received = listener.Received.Wait(TimeSpan.FromSeconds(15));
            Console.WriteLine(received ? "Done" : "No message");
            Log.CloseAndFlush();
            return received ? 0 : 1;
        }
    }
}
