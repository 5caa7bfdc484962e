using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     An http handler that will track the amount of timeouts as a rate and will monitor the maxmium success time as a
    ///     percentile to dynamically configure the timeout of http requests
    /// </summary>
    public class HttpStatisticalTimeoutHandler : DelegatingHandler
    {
        /// <summary>
        ///     The 99th success percentile collector.
        /// </summary>
        private readonly RollingStatisticsCollector<PercentileEntry, long> _99ThPercentile;

        /// <summary>
        ///     The timeout rate collector.
        /// </summary>
        private readonly RollingStatisticsCollector<RateEntry, double> _timeoutRate;

        /// <summary>
        ///     The sampling rate collector. Will have to wait for one full reset window before it can calculate any value.
        /// </summary>
        private readonly RollingStatisticsCollector<RateEntry, double> _samplingRate;

        /// <summary>
        ///     The timeout history that will be used to calculate progression during sampling.
        /// </summary>
        private readonly List<long> _timeoutHistory;

        /// <summary>
        ///     The last time when the service was sampling and had a stable 99th percentile.
        /// </summary>
        private DateTimeOffset _stableTime;

        /// <summary>
        ///     The sample size for progression evaluation.
        /// </summary>
        private readonly int _stabilizationSampleSize;

        /// <summary>
        ///     The stabilization threshold in percent for progression evaluation
        /// </summary>
        private readonly int _stabilizationThreshold;

        /// <summary>
        ///     The time to wait until resampling is done.
        /// </summary>
        private readonly TimeSpan _resampleTimeout;

        /// <summary>
        ///     The minimum to wait for a response.
        /// </summary>
        private readonly TimeSpan _minimumTimeout;

        /// <summary>
        ///     Gets whether the service is sampling or not.
        /// </summary>
        public bool Sampling => _sampling;

        /// <summary>
        ///     Whether the handler is sampling traffic.
        /// </summary>
        private volatile bool _sampling;

        /// <summary>
        ///     Whether the handler is in monitoring mode or not.
        /// </summary>
        private readonly bool _monitor;

        /// <summary>
        ///     Gets the metrics name.
        /// </summary>
        public string MetricsName { get; }

        /// <summary>
        ///     The hook that will be invoked at certain points.
        /// </summary>
        private readonly IStatisticalTimeoutHandlerExecutionHook _hook;

        /// <summary>
        ///     The low success rate threshold.
        /// </summary>
        private const double LowSuccessThreshold = .975;

        /// <summary>
        ///     The high success percentage.
        /// </summary>
        private const double HighSuccessThreshold = .999;

        /// <summary>
        ///     Whether the object has already been disposed.
        /// </summary>
        private bool _disposed;

        /// <summary>
        ///     Creates a new timeout handler with the given options.
        /// </summary>
        /// <param name="configuration">
        ///     The timeout handler options.
        /// </param>
        public HttpStatisticalTimeoutHandler(HttpStatisticalTimeoutConfiguration configuration)
        {
            Guard.IsNull(configuration, nameof(HttpStatisticalTimeoutConfiguration));
            Guard.IsZero(configuration.SamplingWindowCount, nameof(configuration.SamplingWindowCount));
            Guard.IsFalse(configuration.SamplingWindowSize.HasValue, nameof(configuration.SamplingWindowSize));
            Guard.IsZero(configuration.ResetWindowCount, nameof(configuration.ResetWindowCount));
            Guard.IsFalse(configuration.ResetWindowSize.HasValue, nameof(configuration.ResetWindowSize));
            Guard.IsZero(configuration.StabilizationSampleSize, nameof(configuration.StabilizationSampleSize));
            Guard.IsFalse(configuration.ResampleTimeout.HasValue, nameof(configuration.ResampleTimeout));
            Guard.IsFalse(configuration.MinimumTimeout.HasValue, nameof(configuration.MinimumTimeout));
            Guard.IsNullOrWhiteSpace(configuration.Name, nameof(configuration.Name));
            Guard.IsNull(configuration.Hook, nameof(configuration.Hook));
            Guard.IsNull(configuration.TimeoutStateCollector, nameof(configuration.TimeoutStateCollector));

            // Collects successful response times while sampling. Each window update runs
            // HandlePercentileUpdate, which can end sampling.
            _99ThPercentile = new RollingStatisticsCollector<PercentileEntry, long>(configuration.SamplingWindowCount,
                                                                                      configuration.SamplingWindowSize.Value,
                                                                                      HandlePercentileUpdate,
                                                                                      () => new PercentileEntry(10));
            _timeoutRate = new RollingStatisticsCollector<RateEntry, double>(configuration.ResetWindowCount,
                                                                              configuration.ResetWindowSize.Value,
                                                                              RateEntry.CalculateRate,
                                                                              () => new RateEntry());
            // A single one-minute window, so the sampling rate has no value until the first full
            // minute has passed.
            _samplingRate = new RollingStatisticsCollector<RateEntry, double>(1,
                                                                               TimeSpan.FromMinutes(1),
                                                                               LogCalculateSamplingRate,
                                                                               () => new RateEntry());
            _timeoutHistory = new List<long>(_stabilizationSampleSize);
            _stabilizationSampleSize = configuration.StabilizationSampleSize;
            _stabilizationThreshold = configuration.StabilizationThreshold;
            _resampleTimeout = configuration.ResampleTimeout.Value;
            _minimumTimeout = configuration.MinimumTimeout.Value;
            MetricsName = configuration.Name;
            _monitor = configuration.MonitoringOnly;
            _hook = configuration.Hook;
            configuration.TimeoutStateCollector.AddTimeoutHandler(this);

            // The handler starts out sampling, so no timeout is applied until a percentile has
            // been learned from real traffic.
            ChangeSampling(true);
        }

        private double LogCalculateSamplingRate(IEnumerable<RateEntry> entries)
        {
            var tpm = RateEntry.CalculateRate(entries);

            // The hook gets the rate scaled by 100 and truncated, so 0.9876 is recorded as 98.
            _hook.RecordSamplingRate(MetricsName, (int) (tpm * 100));
            return tpm;
        }

        /// <summary>
        ///     Changes whether the service should be sampling or not.
        /// </summary>
        /// <param name="sampling">
        ///     Is the service sampling?
        /// </param>
        private void ChangeSampling(bool sampling)
        {
            // The hook is told before the flag changes, so it sees the switch as it begins.
            _hook.OnChangeSampling(MetricsName, sampling);
            _sampling = sampling;
            if (sampling)
            {
                // Only one collector runs at a time. Sampling feeds the percentile, and timed mode
                // feeds the timeout rate.
                _timeoutRate.Stop();
                _99ThPercentile.Resume();
            }
            else
            {
                _99ThPercentile.Stop();
                _timeoutRate.Resume();
                // Clearing the history makes the next sampling period judge stability only on its
                // own percentiles.
                _timeoutHistory.Clear();
                // This restarts the resample clock, so ShouldResample stays false for a full
                // _resampleTimeout after leaving sampling.
                _stableTime = DateTimeOffset.Now;
            }
        }

        /// <summary>
        ///     Checks whether the success rate is out of bounds to start sampling.
        /// </summary>
        private bool SuccessIsOutOfBounds
        {
            get
            {
                // Until the timeout rate has a value, the handler stays in timed mode. Below 97.5%
                // success it resamples. Above 99.9% it also resamples when the learned percentile
                // is above the minimum, so an overly generous timeout gets relearned.
                if (_timeoutRate.HasValue)
                    if (_timeoutRate.Value < LowSuccessThreshold)
                        return true;
                    else
                        return _99ThPercentile.Value > _minimumTimeout.TotalMilliseconds &&
                               _timeoutRate.Value > HighSuccessThreshold;

                return false;
            }
        }

        /// <summary>
        ///     Checks whether the service should start resampling.
        /// </summary>
        private bool ShouldResample => DateTimeOffset.Now.Subtract(_resampleTimeout) > _stableTime;

        /// <summary>
        ///     The main send, which either samples the response time or applies the learned timeout.
        /// </summary>
        /// <param name="request" />
        /// <param name="cancellationToken" />
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
                                                                     CancellationToken cancellationToken)
        {
            var logItem = request.GetExecutionContext()?.GetLogItem();

            // This is checked only in timed mode. Switching here makes this same request a sample.
            if (!_sampling)
                if (SuccessIsOutOfBounds || ShouldResample)
                    ChangeSampling(true);

            if (!_sampling)
            {
                HttpResponseMessage timedResponse;
                using (var abortCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    // cts cancels only the delay timer, while abortCts cancels the outgoing call.
                    // Both also follow the caller's token.
                    using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, abortCts.Token))
                    {
                        // The effective timeout is never below the minimum. With a 500 ms minimum,
                        // a learned 320 ms gives 500 ms and a learned 800 ms gives 800 ms.
                        var timeoutMilliseconds = Math.Max((long) _minimumTimeout.TotalMilliseconds, _99ThPercentile.Value);
                        var timeoutTask = Task.Delay((int) timeoutMilliseconds, cts.Token);
                        var responseTask = base.SendAsync(request, abortCts.Token);
                        if (await Task.WhenAny(timeoutTask, responseTask).ConfigureAwait(false) == responseTask)
                        {
                            // This stops the timer so the delay task does not keep running after
                            // the response arrived.
                            cts.Cancel();
                            // The reported value is the timeout budget, not the measured response
                            // time.
                            _hook.OnSuccess(MetricsName, timeoutMilliseconds, logItem);
                            // A response in time records a tracked event, while a timeout only
                            // bumps the total. Their ratio is the success rate checked above.
                            _timeoutRate.PerformOnCurrent(x => x.AddTrackedEvent());
                            timedResponse = await responseTask.ConfigureAwait(false);
                        }
                        else
                        {
                            _hook.OnTimeout(MetricsName, timeoutMilliseconds, logItem);
                            _timeoutRate.PerformOnCurrent(x => x.IncrementTotalCount());

                            // In monitoring mode the timeout is recorded but the real response is
                            // still awaited and returned.
                            if (_monitor)
                            {
                                cts.Cancel();
                                timedResponse = await responseTask.ConfigureAwait(false);
                            }
                            else
                            {
                                // This aborts the inner call and answers with 504 Gateway Timeout
                                // instead.
                                abortCts.Cancel();
                                timedResponse = request.CreateResponse(HttpStatusCode.GatewayTimeout);
                            }
                        }
                    }
                }

                // Timed requests add only to the total of the sampling rate. Sampled requests add
                // tracked events.
                _samplingRate.PerformOnCurrent(x => x.IncrementTotalCount());

                return timedResponse;
            }

            _hook.OnSample(MetricsName);
            var callbackTask = base.SendAsync(request, cancellationToken);

            // The stopwatch starts after SendAsync has returned its task, so any synchronous part
            // of the inner call is not timed.
            var stopWatch = Stopwatch.StartNew();
            var response = await callbackTask.ConfigureAwait(false);
            // Only successful status codes feed the percentile, so fast failures cannot pull the
            // learned timeout down.
            if (response.IsSuccessStatusCode)
            {
                var elapsed = stopWatch.ElapsedMilliseconds;
                _99ThPercentile.PerformOnCurrent(e => { e.AddValue(elapsed); });
            }

            _samplingRate.PerformOnCurrent(x => x.AddTrackedEvent());

            return response;
        }

        private long HandlePercentileUpdate(IEnumerable<PercentileEntry> entries)
        {
            var percentile = PercentileEntry.CalculatePercentile(99, entries);
            if (_sampling)
            {
                // The history holds at most _stabilizationSampleSize percentiles, one per window
                // update while sampling.
                _timeoutHistory.Add(percentile);
                if (_timeoutHistory.Count != _stabilizationSampleSize)
                    return percentile;

                // The spread is taken relative to the maximum, in percent. For example, 400..440
                // ms gives 40 / 440 * 100 ≈ 9.1.
                var progression = (float) (_timeoutHistory.Max() - _timeoutHistory.Min()) / _timeoutHistory.Max() * 100;
                // If the percentiles are stable enough, sampling ends and the learned value is
                // used as the timeout.
                if (progression < _stabilizationThreshold)
                    ChangeSampling(false);
                else
                    _timeoutHistory.RemoveAt(0);
            }

            return percentile;
        }

        /// <summary>
        ///     Disposes all tracking resources.
        /// </summary>
        /// <param name="disposing">
        ///     True if called from Dispose(), false otherwise.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The check on _disposed makes a repeated Dispose leave the collectors alone.
            if (disposing && !_disposed)
            {
                _99ThPercentile.Dispose();
                _timeoutRate.Dispose();
                _samplingRate.Dispose();
                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
