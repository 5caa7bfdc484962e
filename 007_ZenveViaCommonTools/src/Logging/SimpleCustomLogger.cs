using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Linq;

namespace ZenveVia.Common.Tools.Logging
{
    /// <seealso cref="ZenveVia.Common.Tools.ICustomLogger" />
    public class SimpleCustomLogger : ICustomLogger
    {
        private readonly string filePath;
        private readonly object sync = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleCustomLogger"/> class.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public SimpleCustomLogger(string filePath)
        {
            this.filePath = filePath;
        }

        /// <summary>
        /// Gets the name of the product.
        /// </summary>
        public static string GetProductName()
        {
            // Text before the first dot of the entry assembly file name, e.g. "Agent.Service.exe"
            // gives "Agent".
            var assemblyName = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            return assemblyName.Split('.').FirstOrDefault();
        }

        /// <param name="message">The message.</param>
        public void Information(string message)
        {
            WriteTextToFile($"[Info] {message}", false);
        }

        /// <param name="message">The message.</param>
        public void Error(string message)
        {
            WriteTextToFile($"[Error] {message}", true);
        }

        /// <param name="exception">The exception.</param>
        /// <param name="message">The message.</param>
        public void Error(Exception exception, string message)
        {
            WriteTextToFile($"[Error] {message}\r\n{exception}", true);
        }

        /// <summary>
        /// Writes the text to file.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="isError">if set to <c>true</c> [is error].</param>
        private void WriteTextToFile(string text, bool isError)
        {
            // A null path turns off all output, including the event-log fallback.
            if (filePath == null)
                return;

            try
            {
                // The lock serializes appends within this instance only.
                lock (sync)
                {
                    // Timestamps are UTC, formatted with "G" in the current culture.
                    File.AppendAllText(filePath, $"{DateTime.UtcNow:G} {text}\r\n");
                }
            }
            catch (Exception)
            {
                // Only errors fall back to the Application event log; information lines are lost
                // if the append fails.
                if (isError)
                {
                    WriteToEventLog(text);
                }

            }
        }

        /// <summary>
        /// Writes to event log.
        /// </summary>
        /// <param name="text">The text.</param>
        private void WriteToEventLog(string text)
        {
            try
            {
                // Writes as source "Application" with event id 101 and category 1. Any failure is
                // swallowed so logging never throws.
                using (var eventLog = new EventLog("Application"))
                {
                    eventLog.Source = "Application";
                    eventLog.WriteEntry(text, EventLogEntryType.Error, 101, 1);
                }
            }
            catch
            {
            }
        }
    }
}
