using System;
using System.Configuration;
using System.Threading;

namespace Pac
{
    /// <summary>
    /// Starts the cache service and runs it until Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using (var host = new PacHost())
            {
                host.Start(ConfigurationManager.AppSettings);
                Console.WriteLine("Press Ctrl+C to stop.");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) =>
                {
                    // Cancelling keeps the process alive, so the using block disposes the host
                    // before Main returns.
                    e.Cancel = true;
                    stop.Set();
                };
                stop.Wait();
            }
        }
    }
}
