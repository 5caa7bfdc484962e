namespace ZenveVia.Common.Tools
{
    using System;
    using System.Net.NetworkInformation;
    using PubnubApi;
    using ZenveVia.Common.Tools.Logging;

    /// <summary>
    /// Forwards PubNub library log text to the shared logger.
    /// </summary>
    internal class PubnubLoggerInternal : IPubnubLog
    {
        private readonly PubnubLogger logger;

        // The host pinged on a timeout: the appSettings value "PingHost", else 8.8.8.8.
        private static string PingHost => System.Configuration.ConfigurationManager.AppSettings["PingHost"] ?? "8.8.8.8";

        public PubnubLoggerInternal(PubnubLogger logger)
        {
            this.logger = logger;
        }

        public void WriteToLog(string logText)
        {
            // On a request timeout line, it pings a host to tell network loss from a service
            // problem.
            if (logText.Contains("**WP7 OnPubnubWebRequestTimeout**"))
            {
                this.logger.Write($"Heartbeat timeout detected. Run ping {PingHost}", Splat.LogLevel.Info);
                Ping();
            }
            
            this.logger.Write(logText, Splat.LogLevel.Info);
        }

        private bool Ping()
        {
            try
            {
                using var pingSender = new Ping();
                this.logger.Write($"Start ping {PingHost}", Splat.LogLevel.Info);
                // Synchronous ping on the logging thread; it blocks until the reply or the default
                // timeout.
                var reply = pingSender.Send(PingHost);
                this.logger.Write($"Ping reply: {reply?.Status}, {reply?.Address}, {reply?.RoundtripTime}", Splat.LogLevel.Info);
                return reply?.Status == IPStatus.Success;
            }
            catch (Exception ex)
            {
                this.logger.Write("Exception during GET google.com: " + ex.Message, Splat.LogLevel.Error);
                return false;
            }
        }
    }
}
