/*
 * Configures the process-wide Serilog logger. The local setup writes a daily rolling file and, if
 * asked, a colored console. The remote setup adds a Rollbar sink for errors on top of the same
 * local sinks. Both configure methods flush and close the previous global logger before replacing
 * it. The console flag and custom log file are static state set only by ConfigureLocal, so
 * ConfigureRemote reuses whatever the last ConfigureLocal call left. ConfigureSquirrel separately
 * registers a Squirrel logger with Splat.
 */
using System;
using System.IO;
using Serilog;
using Splat;

namespace ZenveVia.Common.Tools.Logging
{
    public static class Logger
    {
        public enum Mode
        {
            Staging,
            Production
        }

        public static readonly string MainModuleRollbarToken = "<ROLLBAR_ACCESS_TOKEN>";
        public static readonly string LiveAgentRollbarToken = "<ROLLBAR_ACCESS_TOKEN>";

        private static bool supportConsole = false;
        private static string customLogFile = null;

        public static void ConfigureLocal(bool supportConsole, string version, string customLogFile = null)
        {
            // These fields must be stored before the configuration is built, because
            // CreateLocalConfiguration and LogDirectory read them.
            Logger.supportConsole = supportConsole;
            Logger.customLogFile = customLogFile;

            Log.CloseAndFlush();
            Log.Logger = CreateLocalConfiguration(version, null).CreateLogger();
        }

        public static void ConfigureRemote(string rollbarToken, Mode environment, string uuid, string customerId,
            string customerName, string shopName, string version, string cloudLogsUrl)
        {
            Log.CloseAndFlush();
            // The environment name is lowercased, so Mode.Staging becomes "staging". Only Error
            // and Fatal events reach Rollbar.
            Log.Logger = CreateLocalConfiguration(version, cloudLogsUrl)
                .WriteTo.Rollbar(rollbarToken, environment.ToString().ToLower(), LogDirectory, uuid, customerId
                    , customerName, shopName, Serilog.Events.LogEventLevel.Error).CreateLogger();
        }

        /// <summary>
        /// With a custom log file, logs go into that file's folder; otherwise they go into the logs
        /// folder resolved by PathUtils.
        /// </summary>
        public static string LogDirectory => customLogFile == null
            ? PathUtils.ToProgramDataPath("logs")
            : Path.GetDirectoryName(customLogFile);

        public static void ConfigureSquirrel()
        {
            Locator.CurrentMutable.RegisterConstant(new SquirrelLogger(), typeof(Splat.ILogger));
        }

        private static Serilog.LoggerConfiguration CreateLocalConfiguration(string version, string cloudLogsUrl)
        {
            var config = new Serilog.LoggerConfiguration();
            config = config
                .MinimumLevel.Information();

            // RollingFile replaces {Date} with the current date, giving one file per day. When a
            // custom log file is set, its path is used instead.
            var logFilename = "{Date}-" + $"{PathUtils.GetApplicationFileNameWithoutExtension()}.log";
            var logPath = customLogFile ?? Path.Combine(LogDirectory, logFilename);

            // Each file is capped at 10 MB (10 * 1024 * 1024 = 10,485,760 bytes) and at most 5
            // files are kept. The sink's Debug floor is below the logger's Information minimum, so
            // the file still receives only Information and above.
            config = config
                .Enrich.With(new ThreadIdEnricher())
                .Enrich.WithProperty("Version", version)
                .WriteTo.RollingFile(logPath, Serilog.Events.LogEventLevel.Debug,
                    "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] v{Version} ({ThreadId}) {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 10 * 1024 * 1024, retainedFileCountLimit: 5);

            if (supportConsole)
                config = config.WriteTo.LiterateConsole(
                    outputTemplate:
                    "[{Timestamp:HH:mm:ss.fff} {Level:u3}] ({ThreadId}) {Message:lj}{NewLine}{Exception}");

            return config;
        }

        private static Serilog.LoggerConfiguration Rollbar(this Serilog.Configuration.LoggerSinkConfiguration
                loggerConfiguration, string accessToken, string environment, string logDirectory,
            string uuid, string customerId, string customerName, string shopName,
            Serilog.Events.LogEventLevel restrictedToMinimumLevel = Serilog.Events.LogEventLevel.Verbose) =>
            loggerConfiguration.Sink(new RollbarSink(accessToken, environment, logDirectory, uuid, customerId
                , customerName, shopName), restrictedToMinimumLevel);
    }
}
