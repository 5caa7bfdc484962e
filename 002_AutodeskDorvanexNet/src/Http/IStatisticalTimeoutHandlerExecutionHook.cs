using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// Told of what the statistical timeout handler does.
    /// </summary>
    public interface IStatisticalTimeoutHandlerExecutionHook
    {
        /// <summary>
        /// Each call names the handler by its metricsName, so one hook can serve several handlers.
        /// </summary>
        void OnSuccess(string metricsName, long timeout, LogItem logItem);
        void OnTimeout(string metricsName, long timeout, LogItem logItem);
        void OnSample(string metricsName);
        void OnChangeSampling(string metricsName, bool sampling);
        void CountRunningHandlers(string metricsName);
        void CountSamplingHandlers(string metricsName);
        void RecordSamplingRate(string metricsName, int samplingRate);
    }
}
