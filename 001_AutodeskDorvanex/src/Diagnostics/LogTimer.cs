/*
 * Measures elapsed time with a Stopwatch and writes the milliseconds to a LogItem property, a
 * metrics timer, or both. The caller must call Start. Dispose stops the watch and calls Record,
 * which writes only once until Reset clears the flag.
 */
using System;
using System.Diagnostics;

namespace Autodesk.Dorvanex.Diagnostics
{
	public class LogTimer : IDisposable
	{

		/// <summary>
		/// Records into the base duration field.
		/// </summary>
		public LogTimer(LogItem item) : this(item, BaseFacet.Duration)
		{
		}

		public LogTimer(LogItem item, string key)
			: this(item, key, null, null)
		{
		}

		public LogTimer(IMetricsLog metricsLog, string metricName)
			: this(null, null, metricsLog, metricName)
		{
		}

		public LogTimer(LogItem item, string key, IMetricsLog metrics, string metricName)
		{
			_item = item;
			_key = key;
			_metrics = metrics;
			_metricName = metricName;
		}

		public TimeSpan Elapsed => _sw.Elapsed;

		public long ElapsedMilliseconds => _sw.ElapsedMilliseconds;

		public void Start() => _sw.Start();

		public void Stop() => _sw.Stop();

		public void Record()
		{
			// Prevents double writes: an explicit Record followed by Dispose keeps only the first
			// value.
			if (_alreadyRecorded) return;

			if (_item != null) _item.Properties[_key] = _sw.ElapsedMilliseconds;
			if (null != _metrics) _metrics.Timer(_metricName, _sw.ElapsedMilliseconds);

			_alreadyRecorded = true;
		}

		public void Reset()
		{
			_sw.Reset();
			_alreadyRecorded = false;
		}

		public void Dispose()
		{
			// Stopping before Record fixes the value. If Start was never called, 0 is recorded.
			_sw.Stop();

			Record();
            GC.SuppressFinalize(this);
		}

		private readonly Stopwatch _sw = new Stopwatch();

		private readonly LogItem _item;
		private readonly string _key;

		private readonly string _metricName;
		private readonly IMetricsLog _metrics;
		private bool _alreadyRecorded;
	}
}
