using Serilog.Core;
using Serilog.Events;
using System.Threading;

namespace ZenveVia.Common.Tools.Logging
{
    /// <seealso cref="Serilog.Core.ILogEventEnricher" />
    public class ThreadIdEnricher : ILogEventEnricher
    {
        /// <summary>
        /// Enrich the log event.
        /// </summary>
        /// <param name="logEvent">The log event to enrich.</param>
        /// <param name="propertyFactory">Factory for creating new properties to add to the event.</param>
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // AddPropertyIfAbsent keeps a ThreadId already on the event. The value feeds the
            // {ThreadId} token in CustomLogger's output template.
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ThreadId", Thread.CurrentThread.ManagedThreadId));
        }
    }
}
