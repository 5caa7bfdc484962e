/*
 * Adapts Splat's logging interface onto a private Serilog logger that writes to its own daily
 * rolling file, named from the application name and the suffix passed to the constructor. The
 * constructor builds the file path and the Serilog pipeline once. Each Write drops messages below
 * Level, then maps the Splat level to a Serilog level. The overloads that take a Type ignore it
 * and forward to the plain overloads.
 */
using Serilog;
using Serilog.Events;
using Serilog.Core;
using System;
using ZenveVia.Common.Tools;
using System.IO;
using Splat;
using ILogger = Splat.ILogger;

namespace ZenveVia.Common.Tools.Logging
{
    /// <seealso cref="Splat.ILogger" />
    public class CustomLogger : ILogger
    {
        private readonly string customLoggerSuffix;
        private readonly Serilog.ILogger logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomLogger"/> class.
        /// </summary>
        /// <param name="customLoggerSuffix">The custom logger suffix.</param>
        public CustomLogger(string customLoggerSuffix)
        {
            this.customLoggerSuffix = customLoggerSuffix;

            var name = PathUtils.GetApplicationFileNameWithoutExtension();
            // Only the part before the first dot is kept, so "App.Service" becomes "App"; with no
            // dot (-1) or a leading dot (0) the whole name stays.
            var length = name.IndexOf(".", StringComparison.Ordinal);
            if (length > 0)
            {
                name = name.Substring(0, length);
            }

            // The sink replaces "{Date}" with the day's date, so with suffix "Pubnub" the files
            // share one directory as "<date>-App.Pubnub.log", split at 1 MB with 5 files kept.
            string path = Path.Combine(Logger.LogDirectory, "{Date}-" + $"{name}.{customLoggerSuffix}.log");
            logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .Enrich.With(new ThreadIdEnricher())
                .WriteTo.RollingFile(
                    path,
                    LogEventLevel.Verbose,
                    "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] ({ThreadId}) {Message}{NewLine}{Exception}",
                    null,
                    1048576/*1MB*/,
                    5)
                .CreateLogger();
        }


        /// <param name="message">The message.</param>
        /// <param name="logLevel">The log level.</param>
        public void Write(string message, LogLevel logLevel)
        {
            // Relies on the numeric order of LogLevel; Level starts at the enum's default value
            // until a caller sets it.
            if (logLevel < Level)
                return;

            logger.Write(Convert(logLevel), message);
        }

        /// <summary>
        /// Converts the specified log level.
        /// </summary>
        /// <param name="logLevel">The log level.</param>
        public void Write(Exception exception, string message, LogLevel logLevel)
        {
            if (logLevel < Level)
                return;

            logger.Write(Convert(logLevel), exception, message);
        }

        public void Write(string message, Type type, LogLevel logLevel) => Write(message, logLevel);

        public void Write(Exception exception, string message, Type type, LogLevel logLevel) => Write(exception, message, logLevel);

        /// <summary>
        /// Any LogLevel not listed falls back to Information rather than throwing.
        /// </summary>
        static LogEventLevel Convert(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Debug:
                    return LogEventLevel.Debug;
                case LogLevel.Info:
                    return LogEventLevel.Information;
                case LogLevel.Warn:
                    return LogEventLevel.Warning;
                case LogLevel.Error:
                    return LogEventLevel.Error;
                case LogLevel.Fatal:
                    return LogEventLevel.Fatal;
                default:
                    return LogEventLevel.Information;
            }
        }

        public LogLevel Level { get; set; }
    }
}
