using System;
using System.IO;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests.Dorvanex
{
    /// <summary>
    /// Console.Out is process-wide, so tests that replace it must not run alongside each other.
    /// </summary>
    [CollectionDefinition("Console", DisableParallelization = true)]
    public class ConsoleCollection
    {
    }

    [Collection("Console")]
    public class LoggingTests
    {
        private static string CaptureConsole(Action action)
        {
            var original = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so a throwing action does not leave later output going to
                // the StringWriter.
                Console.SetOut(original);
            }
            return writer.ToString();
        }

        [Fact]
        public void LogItemsAndMetricsAreWrittenThroughTheContextLogger()
        {
            using var root = new UnityExecutionContext();
            using var child = root.CreateChildContext();
            var item = child.GetLogItem();
            // This is set after the item exists, yet the output below must contain it, so global
            // properties are applied when an item is written.
            LogItem.GlobalProperties["origin_server"] = "test-host";

            Assert.Same(item, child.GetLogItem());
            Assert.NotSame(item, root.GetLogItem());
            Assert.NotSame(item, child.GetNewLogItem());

            using (var timer = new LogTimer(item))
            {
                timer.Start();
            }
            item.SetSourceService("svc");
            item.SetStatus("OK", true);
            // A later status set with false leaves the earlier one in place; the output below
            // still reads OK.
            item.SetStatus("later", false);
            item.Caching("key", true);
            item.Error(new InvalidOperationException("boom"));

            var output = CaptureConsole(() =>
            {
                child.GetLogger().Debug(item);
                child.GetMetricsLogger().Count("requests");
                child.GetMetricsLogger().Timer("call", 12L);
            });

            // One line per call, in call order: the log item first, then the count metric, then
            // the timer metric.
            var lines = output.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            var json = JObject.Parse(lines[0]);
            Assert.Equal("test-host", (string)json["origin_server"]);
            Assert.Equal("svc", (string)json[BaseFacet.SourceService]);
            Assert.Equal("OK", (string)json[BaseFacet.Status]);
            Assert.NotNull(json[BaseFacet.Duration]);
            // Facets are listed in the order they were added: caching, then error.
            Assert.Equal("caching,error", (string)json[BaseFacet.FacetsIncluded]);
            Assert.True((bool)json["caching_hit"]);
            Assert.StartsWith("System.InvalidOperationException: boom", (string)json[ErrorFacet.Description]);
            Assert.Contains(nameof(LogItemsAndMetricsAreWrittenThroughTheContextLogger), (string)json[ErrorFacet.Traceback]);
            Assert.Equal("requests:+1|c", lines[1]);
            Assert.Equal("call:12|ms", lines[2]);
        }

        [Fact]
        public void AnExceptionIsRenderedWithItsInnerExceptions()
        {
            var output = CaptureConsole(() => new ConsoleLog("test", useColor: false)
                .Error("failed", new Exception("outer", new ArgumentException("inner"))));

            Assert.Contains("failed", output);
            Assert.Contains("System.Exception: outer", output);
            Assert.Contains("System.ArgumentException: inner", output);
        }

        [Fact]
        public void ABadFormatStringThrowsOutOfTheLoggingCall()
        {
            // Index 1 with only one argument: the FormatException reaches the caller instead of
            // being swallowed by the logger.
            Assert.Throws<FormatException>(() => new ConsoleLog("test").InfoFormat("{1}", "only one"));
        }
    }
}
