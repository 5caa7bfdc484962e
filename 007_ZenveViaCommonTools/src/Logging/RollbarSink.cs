/*
 * Forwards Serilog events to Rollbar, attaching the user and customer fields plus the text of
 * today's log files to each report. Emit filters events in order: it skips the sink's own warnings
 * and ManagementException events, then throttles repeats. A repeat counts as the same message
 * template plus the same exception type, and at most 10 are sent per clock hour. Sending runs
 * asynchronously except for Fatal events, which block for up to five minutes, and any send failure
 * is only logged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using RollbarSharp;
using RollbarSharp.Serialization;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace ZenveVia.Common.Tools.Logging
{
    internal class RollbarSink : ILogEventSink
    {
        private readonly string logDirectory;
        private readonly string uuid;
        private readonly string customerId;
        private readonly string customerName;
        private readonly string shopName;
        private readonly string context;
        private readonly RollbarClient client;
        private const int MaxAllowedEventsInHour = 10;
        /// <summary>
        /// Keyed by the hash built in Emit; the value is how many of those events were sent in the
        /// current hour.
        /// </summary>
        private ConcurrentDictionary<int, int> eventCountMap = new ConcurrentDictionary<int, int>();
        /// <summary>
        /// Holds only the hour of the day (0–23), not a full timestamp.
        /// </summary>
        private int actualEventMapHour = DateTime.Now.Hour;

        public RollbarSink(string accessToken,
            string environment,
            string logDirectory,
            string uuid,
            string customerId,
            string customerName,
            string shopName)
        {
            this.logDirectory = logDirectory;
            this.uuid = uuid;
            this.customerId = customerId;
            this.customerName = customerName;
            this.shopName = shopName;
            context = System.IO.Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);

            client = new RollbarClient(new Configuration(accessToken)
            {
                Environment = environment,
                CodeVersion = typeof(RollbarSink).Assembly.GetName().Version.ToString()
            });
        }

        public void Emit(LogEvent logEvent)
        {
            // Send failures are logged with this prefix, so skipping them keeps this sink from
            // reporting its own errors back to Rollbar.
            if (logEvent.MessageTemplate.Text.StartsWith("[RollbarSink]"))
                return;

            if (logEvent.Exception is ManagementException)
                return;

            // A null exception adds nothing to the string, so two events whose templates match but
            // whose property values differ share one counter.
            var hash = (logEvent.MessageTemplate + logEvent.Exception?.GetType().FullName).GetHashCode();

            if (eventCountMap.TryGetValue(hash, out var eventCount) && eventCount >= MaxAllowedEventsInHour)
                return;

            if (DateTime.Now.Hour != actualEventMapHour)
            {
                // On an hour change, keys that had reached the limit are carried over while all
                // others restart from zero.
                eventCountMap = new ConcurrentDictionary<int, int>(eventCountMap
                    .Where(p => p.Value >= MaxAllowedEventsInHour));
                actualEventMapHour = DateTime.Now.Hour;
            }

            // Example: the tenth event finds a count of 9, stores 10 and is sent; the eleventh
            // finds 10 and returns above.
            eventCountMap.AddOrUpdate(hash, 1, (key, count) => count + 1);

            try
            {
                // Exceptions go with the rendered message only; plain messages also send every
                // event property as its string form.
                var task = logEvent.Exception != null
                    ? client.SendException(logEvent.Exception, logEvent.RenderMessage(), Convert(logEvent.Level),
                        model =>
                        {
                            Build(model);
                        })
                    : client.SendMessage(logEvent.RenderMessage(), Convert(logEvent.Level),
                        logEvent.Properties.ToDictionary(pair => pair.Key, pair => (object)pair.Value.ToString()),
                        model =>
                        {
                            Build(model);
                        });

                // Wait for fatal event logging to prevent losing events.
                if (logEvent.Level == LogEventLevel.Fatal)
                    task.Wait(TimeSpan.FromMinutes(5));
            }
            catch (Exception ex)
            {
                // The "[RollbarSink]" prefix makes the check at the top of Emit drop this warning.
                Log.Warning(ex, "[RollbarSink] Error send data to Rollbar.");
            }
        }



        private void AddLogFilesTo(IDictionary<string, object> data)
        {
            try
            {
                // Matches the "{Date}-" file names that CustomLogger writes, limited to today's
                // date.
                var files = System.IO.Directory.EnumerateFiles(logDirectory, $"{DateTime.Now:yyyyMMdd}-*");
                foreach (string file in files)
                {
                    try
                    {
                        // The key is the text after the first '-' in the returned path; when two
                        // files give the same key, the first one wins.
                        string fileName = file.Split(new[] { '-' }, 2, StringSplitOptions.RemoveEmptyEntries)[1];
                        if (!data.ContainsKey(fileName))
                        {
                            data.Add(fileName, ReadFileOrError(System.IO.Path.Combine(logDirectory, file)));
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the error text instead of throwing, so one unreadable file doesn't lose the
        /// whole report.
        /// </summary>
        public static string ReadFileOrError(string path)
        {
            try
            {
                return FileUtils.ReadAllText(path);
            }
            catch (Exception ex)
            {
                return $"Error reading '{path}' log file.\n{ex}";
            }
        }

        private void Build(DataModel model)
        {
            model.Person.Id = uuid;
            model.Person.Username = customerName;
            // Custom is replaced on each report, so any entries the client put there before are
            // discarded.
            model.Custom = new Dictionary<string, object>()
            {
                {"shopName", shopName},
                {"customerId", customerId}
            };

            AddLogFilesTo(model.Custom);

            model.Context = context;
        }

        /// <summary>
        /// Verbose and Debug both map to "Debug", Fatal maps to "Critical", and any other value
        /// maps to "Error".
        /// </summary>
        private string Convert(LogEventLevel level)
        {
            switch (level)
            {
                case LogEventLevel.Verbose:
                    return "Debug";
                case LogEventLevel.Debug:
                    return "Debug";
                case LogEventLevel.Information:
                    return "Info";
                case LogEventLevel.Warning:
                    return "Warning";
                case LogEventLevel.Error:
                    return "Error";
                case LogEventLevel.Fatal:
                    return "Critical";
                default:
                    return "Error";
            }
        }
    }
}
