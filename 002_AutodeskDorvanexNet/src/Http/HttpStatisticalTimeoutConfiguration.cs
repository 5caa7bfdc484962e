/*
 * Carries the settings for a statistical timeout: sampling and reset windows, each given as a size
 * and a count, a stabilization sample size and threshold, resample and minimum timeouts, a name, a
 * monitoring-only flag, and a hook and a state collector.
 */
using System;

namespace Autodesk.Dorvanex.Net.Http
{
    #region Other Types
    public class HttpStatisticalTimeoutConfiguration
    {
        public HttpStatisticalTimeoutConfiguration()
        {

        }

        /// <summary>
        /// The constructor sets nothing, so the nullable TimeSpan settings stay null and the int
        /// settings stay zero until assigned.
        /// </summary>
        public TimeSpan? SamplingWindowSize { get; set; }
        public int SamplingWindowCount { get; set; }

        public TimeSpan? ResetWindowSize { get; set; }
        public int ResetWindowCount { get; set; }

        public int StabilizationSampleSize { get; set; }
        public int StabilizationThreshold { get; set; }
        public TimeSpan? ResampleTimeout { get; set; }
        public TimeSpan? MinimumTimeout { get; set; }

        public string Name { get; set; }
        public bool MonitoringOnly { get; set; }

        public IStatisticalTimeoutHandlerExecutionHook Hook { get; set; }
        public ITimeoutStateCollector TimeoutStateCollector { get; set; }
    }
    #endregion
}
