using System;
using System.Net.Cache;
using Autodesk.Dorvanex.Net.Http;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// The settings of a web-service client: endpoint, retries, timeouts and the handlers to use.
    /// </summary>
    public interface IWebServiceClientConfig
    {
        int ConnectionLimit { get; set; }
        bool RecordDiagnostics { get; set; }
        int MaxIdleTime { get; set; }
        bool CopyLogItemCorrelationIdToHeader { get; set; }
        /// <summary>
        /// The timeouts are nullable, so an unset timeout differs from TimeSpan.Zero, unlike
        /// BatchTimeout.
        /// </summary>
        TimeSpan? ReadWriteTimeout { get; set; }
        RetryOptions RetryOptions { get; set; }
        /// <summary>
        /// ServiceName is the only read-only setting; the rest can be changed after the config is
        /// built.
        /// </summary>
        string ServiceName { get; }
        TimeSpan? Timeout { get; set; }
        bool UseNagleAlgorithm { get; set; }
        Uri GetEndpoint();
        RequestCacheLevel ClientCachingLevel { get; set; }
        bool StatisticalTimeout { get; set; }
        HttpStatisticalTimeoutConfiguration StatisticalTimeoutConfiguration { get; set; }
        bool Batch { get; set; }
        TimeSpan BatchTimeout { get; set; }
        int BatchSize { get; set; }
        bool Throttle { get; set; }
        int MaxConcurrentRequests { get; set; }
        bool ForwardXAdsHeaders { get; set; }
        bool IsForgeClient { get; set; }
    }
}
