using System;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    /// Provides for the writing of metrics.
    /// </summary>
    public interface IMetricsLog : IDisposable
    {
        /// <summary>
        /// Namespace indicates a namespace to qualify the metric name with
        /// eg, metric.name -> "namespace.metric.name"
        /// </summary>
        string Namespace { get; set; }

        /// <summary>
        /// Count adds `count` to the counter with name `name`.
        /// For example, we might record a vote of "thumbs-up" with:
        ///   bucket.vote:+1|c
        /// </summary>
        /// <param name="name">Metric name.</param>
        /// <param name="count">Metric value.</param>
        void Count(string name, int count = 1);

        /// <summary>
        /// Gauge defines a counter-like metric whose value does not represent an event
        /// per se, but rather defines a meaningful persistent value which can expand and
        /// contract, or indeed even be set explicitly.
        /// As such it has the semantics of counter, but with the possibility for it to both
        /// increase or decrease (where the value is by design rather than a data error).
        /// </summary>
        /// <param name="name">Metric name.</param>
        /// <param name="value">Metric value.</param>
        void Gauge(string name, int value);

        /// <summary>
        /// Timer records a timer metric.
        /// milliseconds is the time in milliseconds taken for some event.
        /// </summary>
        /// <param name="name">Metric name.</param>
        /// <param name="milliseconds">Time measurement.</param>
        void Timer(string name, int milliseconds);

        /// <summary>
        /// Timer records a timer metric.
        /// </summary>
        /// <param name="name">Metric name.</param>
        /// <param name="milliseconds">Time measurement.</param>
        void Timer(string name, long milliseconds);

        /// <summary>
        /// Set provides for a unique occurrence counter.
        /// The distinction here is the expected cardinality of values: one would expect
        /// gauges (say) to have a relatively small cardinality (upto several thousand)
        /// whereas sets often have a substantial cardinality (upto several million).
        /// With a set we're interested in *how many distinct* observations of the metric
        /// are detected rather than the magnitude of a measurement.
        ///
        /// For example, if we wished to know the number of distinct users who visited an
        /// app then we might emit sets with the user id.  Assume these occurences:
        ///   app) 2016-12-25_10:00:00Z seen.daily user.123
        ///   app) 2016-12-25_10:05:00Z seen.hourly user.123
        ///   app) 2016-12-25_10:07:00Z seen.hourly user.456
        ///   app) 2016-12-25_10:08:00Z seen.daily user.666
        /// Then 
        ///   "seen.daily" would have 2 reported and "seen.hourly" 2.
        /// </summary>
        /// <param name="name">Metric name.</param>
        /// <param name="value">Metric value.</param>
        void Set(string name, int value);

        /// <summary>
        /// Calendargram records calendargram metrics.
        /// calendargrams are implemented with sets, but have additional constraints:
        ///  - period must be either `daily`|`weekly`|`monthly`|`quarterly`|`yearly`,
        ///  - value is formatted as `YYYYMMDD.key`, ie base36 of the days since epoch.
        /// </summary>
        /// <param name="name">Metric name.</param>
        /// <param name="value">Metric value.</param>
        /// <param name="period">Reporting period.</param>
        void Calendargram(string name, string value, string period);

        /// <summary>
        /// Calendargram records calendargram metrics.
        /// calendargrams are implemented with sets, but have additional constraints:
        ///  - period must be either `daily`|`weekly`|`monthly`|`quarterly`|`yearly`,
        ///  - value is formatted as `YYYYMMDD.key`, ie base36 of the days since epoch.
        /// </summary>
        /// <param name="name">Metric name.</param>
        /// <param name="value">Metric value.</param>
        /// <param name="period">Reporting period.</param>
        void Calendargram(string name, int value, string period);

        /// <summary>
        /// Raw allows the caller to specify a timestamp for the metric.
        /// This is useful when publishing metrics for which the event was
        /// actually a *while* previously.
        /// </summary>
        /// <param name="name">Metric name.</param>
        /// <param name="value">Metric value.</param>
        /// <param name="epoch">Epoch of event.</param>
        void Raw(string name, int value, long? epoch = null);
    }
}
