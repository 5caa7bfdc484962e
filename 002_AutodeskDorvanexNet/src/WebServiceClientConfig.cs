/*
 * Holds the settings a WebServiceClient reads: retry options, timeouts, caching level, batching,
 * throttling, connection pool values, and the service name used to look up the endpoint. The
 * constructor sets the base defaults. Two factories build variants: a client-side one with
 * exponential retry and default caching, and a server-side one with no retry and a 3-second
 * timeout. Connection limit and idle time fall back to ServicePointManager values unless set, and
 * both timeouts are range-checked on every assignment.
 */
using System;
using System.Net;
using System.Net.Cache;
using Autodesk.Dorvanex.Configuration;
using Autodesk.Dorvanex.Net.Http;

namespace Autodesk.Dorvanex.Net
{
    public class WebServiceClientConfig : IWebServiceClientConfig
    {
        /// <summary>
        /// These equal the .NET Framework's stock ServicePointManager values of 2 connections and
        /// 100000 ms idle time. They are used to tell whether those process-wide values were
        /// changed.
        /// </summary>
        private const int SystemDefaultConnectionLimit = 2;
        private const int SystemDefaultMaxIdleTime = 100000;

        private int? _maxIdleTime;
        private int? _connectionLimit;
        private TimeSpan? _readWriteTimeout;
        private TimeSpan? _timeout;

        public WebServiceClientConfig(string serviceName)
        {
            RecordDiagnostics = false;
            RetryOptions = RetryOptions.Default;
            ServiceName = serviceName;
            UseNagleAlgorithm = false;
            ClientCachingLevel = RequestCacheLevel.BypassCache;
            Batch = false;
            BatchTimeout = TimeSpan.FromMilliseconds(50);
            BatchSize = 300;
            Throttle = false;
            MaxConcurrentRequests = 100;
            ForwardXAdsHeaders = false;
            // This goes through the property setter, so ValidateTimeout runs on it.
            // ReadWriteTimeout stays null because its setter is never called here.
            Timeout = TimeSpan.FromSeconds(15);
            CopyLogItemCorrelationIdToHeader = true;
        }

        public static IWebServiceClientConfig CreateClientSideClientConfig(string serviceName)
        {
            // The Timeout given here is the same 15 s the constructor already set.
            return new WebServiceClientConfig(serviceName) {RetryOptions = RetryOptions.DefaultExponential, Timeout = TimeSpan.FromSeconds(15), ClientCachingLevel = RequestCacheLevel.Default};
        }

        public static IWebServiceClientConfig CreateServerSideClientConfig(string serviceName)
        {
            return new WebServiceClientConfig(serviceName) {RetryOptions = RetryOptions.DefaultNoRetry, Timeout = TimeSpan.FromSeconds(3)};
        }

        public int ConnectionLimit
        {
            get
            {
                if (_connectionLimit.HasValue)
                {
                    return _connectionLimit.Value;
                }

                // When no value has been set, an unchanged process-wide limit of 2 is replaced by
                // 50. A limit that was changed, for example to 10, is returned as it is.
                return ServicePointManager.DefaultConnectionLimit == SystemDefaultConnectionLimit ? 50 : ServicePointManager.DefaultConnectionLimit;
            }
            set
            {
                _connectionLimit = value;
            }
        }

        public bool RecordDiagnostics { get; set; }

        public int MaxIdleTime
        {
            get
            {
                if (_maxIdleTime.HasValue)
                {
                    return _maxIdleTime.Value;
                }

                // The same rule applies here: the stock 100000 ms idle time becomes 50000 ms, and
                // any other process value is kept.
                return ServicePointManager.MaxServicePointIdleTime == SystemDefaultMaxIdleTime ? 50000 : ServicePointManager.MaxServicePointIdleTime;
            }
            set
            {
                _maxIdleTime = value;
            }
        }

        public bool CopyLogItemCorrelationIdToHeader { get; set; }

        public TimeSpan? ReadWriteTimeout
        {
            get { return _readWriteTimeout; }
            set { ValidateTimeout(value); _readWriteTimeout = value; }
        }

        public RetryOptions RetryOptions { get; set; }

        public string ServiceName { get; private set; }

        public TimeSpan? Timeout
        {
            get { return _timeout; }
            set { ValidateTimeout(value); _timeout = value; }
        }

        public bool UseNagleAlgorithm { get; set; }

        public virtual Uri GetEndpoint()
        {
            // The service name is looked up in the endpoint settings on each call. An unknown name
            // gives null, which InvokeAsync passes on when the request marshaller set no endpoint.
            var endpoint = Settings.EndpointSettings.Endpoints.GetEndpoint(ServiceName);
            if (endpoint == null)
            {
                return null;
            }

            return new UriStringBuilder(endpoint.Scheme, endpoint.Host, endpoint.Port, endpoint.Path).ToUri();
        }

        public RequestCacheLevel ClientCachingLevel { get; set; }

        public bool StatisticalTimeout { get; set; }

        public HttpStatisticalTimeoutConfiguration StatisticalTimeoutConfiguration { get; set; }
        public bool Batch { get; set; }
        public TimeSpan BatchTimeout { get; set; }
        public int BatchSize { get; set; }
        public bool Throttle { get; set; }
        public int MaxConcurrentRequests { get; set; }
        public bool ForwardXAdsHeaders { get; set; }
        public bool IsForgeClient { get; set; }

        /// <summary>
        /// A non-null value must be InfiniteTimeout (-1 ms) or greater than zero and at most
        /// Int32.MaxValue ms. For example, TimeSpan.Zero throws, and so does 30 days, since the
        /// limit is about 24.8 days.
        /// </summary>
        private void ValidateTimeout(TimeSpan? value)
        {
            if (!value.HasValue)
            {
                Guard.IsNull(null, "timeout");
            }

            if (value != WebServiceClientConstants.InfiniteTimeout &&
                    (value <= TimeSpan.Zero || value > WebServiceClientConstants.MaxTimeout))
            {
                throw new ArgumentOutOfRangeException("timeout");
            }
        }
    }
}
