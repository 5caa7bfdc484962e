/*
 * Tracks statistical timeout handlers and, on each timer tick, reports every registered handler to
 * the hook, counted under its MetricsName as sampling or running.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;

namespace Autodesk.Dorvanex.Net.Http
{
    public class TimeoutStateCollector : ITimeoutStateCollector, IDisposable
    {
        private Timer _timer;
        private readonly IStatisticalTimeoutHandlerExecutionHook _hook;
        /// <summary>
        /// Used as a concurrent set; TryAdd ignores duplicates, so each handler is counted once per
        /// tick. The bool value is never read.
        /// </summary>
        private readonly ConcurrentDictionary<HttpStatisticalTimeoutHandler, bool> _handlers = new ConcurrentDictionary<HttpStatisticalTimeoutHandler, bool>();

        public TimeoutStateCollector([NotNull] Func<IStatisticalTimeoutHandlerExecutionHook> lazyHook, TimeSpan period)
        {
            _timer = new Timer(QueryHandlers, null, period, period);
            // The hook factory is called once, here.
            _hook = lazyHook();
        }

        private void QueryHandlers(object o)
        {
            // Keys takes a snapshot, so handlers added during a tick are counted from the next
            // tick on.
            foreach (var handler in _handlers.Keys)
            {
                if (handler.Sampling)
                {
                    _hook.CountSamplingHandlers(handler.MetricsName);
                }
                else
                {
                    _hook.CountRunningHandlers(handler.MetricsName);
                }
            }
        }

        public void AddTimeoutHandler(HttpStatisticalTimeoutHandler handler)
        {
            _handlers.TryAdd(handler, true);
        }

        #region IDisposable Implementation

        public void Dispose()
        {
            _timer?.Dispose();
            _timer = null;
        }

        #endregion IDisposable Implementation
    }
}
