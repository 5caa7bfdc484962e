namespace ZenveVia.Common.Tools
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Times the span of a using block and reports it through the log action on Dispose.
    /// </summary>
    public class Profiler : IDisposable
    {
        private readonly string _name;
        private readonly Action<TimeSpan, string> _log;
        private readonly Stopwatch _stopwatch;

        private Profiler(string name, Action<TimeSpan, string> log)
        {
            _name = name;
            _log = log;
            _stopwatch = Stopwatch.StartNew();
        }

        public static Profiler Measure(string name, Action<TimeSpan, string> log)
        {
            return new Profiler(name, log);
        }

        /// <summary>
        /// Calling Dispose twice logs twice; the second call reports the time stopped by the first.
        /// </summary>
        public void Dispose()
        {
            _stopwatch.Stop();
            _log(_stopwatch.Elapsed, _name);
        }
    }
}
