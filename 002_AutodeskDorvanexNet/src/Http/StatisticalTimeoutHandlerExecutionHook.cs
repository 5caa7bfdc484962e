/*
 * Reports timeout-handler events as metrics whose names start with the service name, and can also
 * record the outcome on a LogItem. The metrics log comes from a Lazy, so constructing the hook
 * does not create it. Success and timeout both record the timeout value under the same
 * ".to.Timeout" timer name. They differ in which counter they increment and in the flag they write
 * to the log item.
 */
using System;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex.Net.Http
{
    public class StatisticalTimeoutHandlerExecutionHook : IStatisticalTimeoutHandlerExecutionHook
    {
        /// <summary>
        /// Resolved on first access through MetricsLog, which happens in whichever event method
        /// runs first.
        /// </summary>
        private readonly Lazy<IMetricsLog> _lazyMetricsLog;

        private readonly string _serviceName;

        private IMetricsLog MetricsLog => _lazyMetricsLog.Value;

        public StatisticalTimeoutHandlerExecutionHook(Lazy<IMetricsLog> lazyMetricsLog, string serviceName)
        {
            _lazyMetricsLog = lazyMetricsLog;
            _serviceName = serviceName;
        }

        public void OnSuccess(string metricsName, long timeout, LogItem logItem)
        {
            // Example: service "Plm" and metrics name "Get" give the timer "Plm.Get.to.Timeout".
            // OnTimeout uses that same name, so timeouts from both outcomes feed one timer series.
            MetricsLog.Timer($"{_serviceName}.{metricsName}.to.Timeout", timeout);
            MetricsLog.Count($"{_serviceName}.{metricsName}.to.Success", 1);
            // With a null log item only the metrics are recorded.
            if (logItem != null)
            {
                logItem.Properties["http_dtoh_timed_out"] = false;
                logItem.Properties["http_dynamic_timeout"] = timeout;
            }
        }

        public void OnTimeout(string metricsName, long timeout, LogItem logItem)
        {
            MetricsLog.Timer($"{_serviceName}.{metricsName}.to.Timeout", timeout);
            MetricsLog.Count($"{_serviceName}.{metricsName}.to.Timeout", 1);
            if (logItem != null)
            {
                logItem.Properties["http_dtoh_timed_out"] = true;
                logItem.Properties["http_dynamic_timeout"] = timeout;
            }
        }

        public void OnSample(string metricsName)
        {
            MetricsLog.Count($"{_serviceName}.{metricsName}.to.Sample", 1);
        }

        public void OnChangeSampling(string metricsName, bool sampling)
        {
            // The flag picks the suffix: true gives ".to.Sampling.On", false gives
            // ".to.Sampling.Off".
            MetricsLog.Count(sampling
                ? $"{_serviceName}.{metricsName}.to.Sampling.On"
                : $"{_serviceName}.{metricsName}.to.Sampling.Off", 1);
        }

        public void CountRunningHandlers(string metricsName)
        {
            MetricsLog.Count($"{_serviceName}.{metricsName}.to.Running", 1);
        }

        public void CountSamplingHandlers(string metricsName)
        {
            MetricsLog.Count($"{_serviceName}.{metricsName}.to.Sampling", 1);
        }

        public void RecordSamplingRate(string metricsName, int samplingRate)
        {
            MetricsLog.Gauge($"{_serviceName}.{metricsName}.to.SamplingRate", samplingRate);
        }
    }
}
