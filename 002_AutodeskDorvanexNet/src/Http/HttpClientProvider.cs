/*
 * Builds and caches one HttpClient per configured service name, wrapping an HttpClientHandler in a
 * chain of delegating handlers picked by configuration flags. Both caches are static, so every
 * provider in the process shares them. GetHttpClient looks up the service name. On a miss,
 * CreateHttpClient tunes the ServicePointManager entry for the endpoint once per service name,
 * then builds the handler pipeline and default headers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Autodesk.Dorvanex.Net.Http
{
    public class HttpClientProvider : IHttpClientProvider
    {
        /// <summary>
        /// Only the keys are read; the stored value is always true.
        /// </summary>
        private static readonly IDictionary<string, bool> ServicePointConfigured = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Keyed only by service name, so every provider with the same name gets the client built
        /// by whichever provider created it first, with that provider's batch endpoint and handler
        /// settings.
        /// </summary>
        private static readonly IDictionary<string, System.Net.Http.HttpClient> HttpClients = new ConcurrentDictionary<string, System.Net.Http.HttpClient>();
        private readonly IWebServiceClientConfig _configuration;
        private readonly Uri _endpoint;
        private readonly Uri _batchEndpoint;

        /// <summary>
        /// The context is ignored and no batch endpoint is passed, so with batching on the batch
        /// endpoint check receives null.
        /// </summary>
        [Obsolete("This class no longer requires an IExecutionContext")]
        public HttpClientProvider(IExecutionContext context, IWebServiceClientConfig configuration, Uri endpoint) : this(configuration, endpoint, null)
        {
        }

        [Obsolete("This class no longer requires an IExecutionContext")]
        public HttpClientProvider(IExecutionContext context, IWebServiceClientConfig configuration, Uri endpoint, Uri batchEndpoint) : this(configuration, endpoint, batchEndpoint)
        {
        }

        public HttpClientProvider(IWebServiceClientConfig configuration, Uri endpoint, Uri batchEndpoint)
        {
            Guard.IsNull(endpoint, "endpoint");
            Guard.IsNull(configuration, "IWebServiceClientConfig");
            // The batch endpoint is checked only when batching is on; otherwise null is accepted
            // and stored.
            if (configuration.Batch)
            {
                Guard.IsNull(batchEndpoint, "batchEndpoint");
            }

            _configuration = configuration;
            _endpoint = endpoint;
            _batchEndpoint = batchEndpoint;
        }

        // Returns a thread-safe HttpClient created and configured based on the client configuration
        public System.Net.Http.HttpClient GetHttpClient()
        {
            System.Net.Http.HttpClient httpClient;
            // A hit returns the shared instance, so configuration values changed after the first
            // call for a service name are not reflected in its client.
            if (!HttpClients.TryGetValue(_configuration.ServiceName, out httpClient))
            {
                httpClient = CreateHttpClient();

                HttpClients[_configuration.ServiceName] = httpClient;
            }

            return httpClient;
        }

        protected virtual System.Net.Http.HttpClient CreateHttpClient()
        {
            // net10 has no per-handler cache policy or read/write timeout; the overall Timeout
            // handler still bounds each call.
            var handler = new HttpClientHandler();

            // Optimization for performance: Configure service point for endpoint only once after its first request
            if (!ServicePointConfigured.ContainsKey(_configuration.ServiceName))
            {
                // Tuning is tracked per service name, not per endpoint, so a second endpoint under
                // the same name keeps its service point defaults.
                ConfigureServicePoint(handler.Proxy);
                ServicePointConfigured[_configuration.ServiceName] = true;
            }

            return CreateHttpClient(handler);
        }

        private System.Net.Http.HttpClient CreateHttpClient(HttpClientHandler httpMsgHandler)
        {
            // The guard is given the condition that batching and statistical timeout are both on,
            // which its message declares unsupported.
            Guard.IsTrue(_configuration.Batch && _configuration.StatisticalTimeout, "Using Batching endpoints and statistical timeout at the same time is not supported");

            // HttpClientFactory.Create makes the first handler outermost, so requests pass through
            // diagnostics, batching, throttling, simple timeout, statistical timeout, then the
            // HttpClientHandler, and responses return in reverse.
            var handlers = new List<DelegatingHandler>();

            // Diagnostics
            if (_configuration.RecordDiagnostics)
            {
                handlers.Add(new HttpDiagnosticHandler(_configuration.ServiceName));
            }

            if (_configuration.Batch)
            {
                handlers.Add(new HttpBatchingHandler(_configuration.BatchTimeout, _configuration.BatchSize, _batchEndpoint));
            }

            if (_configuration.Throttle)
            {
                handlers.Add(new HttpThrottlingHandler(_configuration.MaxConcurrentRequests));
            }

            // With no Timeout value no simple timeout handler is added, leaving only the client's
            // own Timeout.
            if (_configuration.Timeout != null)
            {
                handlers.Add(new HttpSimpleTimeoutHandler(_configuration.Timeout.Value));
            }

            if (_configuration.StatisticalTimeout)
            {
                Guard.IsNull(_configuration.StatisticalTimeoutConfiguration, "HttpStatisticalTimeoutConfiguration");
                handlers.Add(new HttpStatisticalTimeoutHandler(_configuration.StatisticalTimeoutConfiguration));
            }

            var httpClient = HttpClientFactory.Create(httpMsgHandler, handlers.ToArray());
            // Without Expect: 100-continue, request bodies are sent at once instead of after the
            // server's interim reply, saving a round trip.
            httpClient.DefaultRequestHeaders.ExpectContinue = false;
            // Set on the default headers, so every request from this client carries Accept:
            // application/json.
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            return httpClient;
        }

        private void ConfigureServicePoint(IWebProxy proxy)
        {
            var sp = ServicePointManager.FindServicePoint(_endpoint, proxy);

            // Settings are applied only when a service point is returned.
            if (sp != null)
            {
                sp.ConnectionLimit = _configuration.ConnectionLimit;
                sp.MaxIdleTime = _configuration.MaxIdleTime;
                sp.UseNagleAlgorithm = _configuration.UseNagleAlgorithm;
            }
        }
    }
}
