namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    /// Writes each metric as a statsd line ("namespace.name:value|type") to a logger at debug level.
    /// </summary>
    public class LogMetricsLog : IMetricsLog
    {
        private readonly ILog log;

        public LogMetricsLog(ILog log)
        {
            this.log = log;
        }

        public string Namespace { get; set; }

        /// <summary>
        /// Non-negative counts get an explicit sign. With Namespace "app", Count("hits") writes
        /// "app.hits:+1|c", and Count("hits", -3) writes "app.hits:-3|c".
        /// </summary>
        public void Count(string name, int count = 1) => Write(name, (count >= 0 ? "+" : "") + count, "c");

        public void Gauge(string name, int value) => Write(name, value.ToString(), "g");

        public void Timer(string name, int milliseconds) => Write(name, milliseconds.ToString(), "ms");

        public void Timer(string name, long milliseconds) => Write(name, milliseconds.ToString(), "ms");

        public void Set(string name, int value) => Write(name, value.ToString(), "s");

        /// <summary>
        /// For example, Calendargram("x", 7, "h") writes "x:7|d|h".
        /// </summary>
        public void Calendargram(string name, string value, string period) => Write(name, value, "d|" + period);

        public void Calendargram(string name, int value, string period) => Write(name, value.ToString(), "d|" + period);

        /// <summary>
        /// The epoch sits between value and type: Raw("x", 5, 1000) writes "x:5|1000|r".
        /// </summary>
        public void Raw(string name, int value, long? epoch = null) => Write(name, value + (epoch.HasValue ? "|" + epoch : ""), "r");

        public void Dispose()
        {
        }

        private void Write(string name, string value, string type)
        {
            // A null or empty Namespace leaves the name without a leading dot.
            log.Debug($"{(string.IsNullOrEmpty(Namespace) ? "" : Namespace + ".")}{name}:{value}|{type}");
        }
    }
}
