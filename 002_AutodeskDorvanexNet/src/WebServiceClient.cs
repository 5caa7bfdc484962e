/*
 * Base class for service clients. Subclasses call InvokeAsync with marshallers for their request
 * and response types, and the base class supplies the endpoint, signing, optional caching, a send
 * with retries, and before and after events. Each client owns a child of the execution context it
 * is given, and each call opens a further child for its own duration. That child is attached to
 * the request metadata, its log item and every HTTP message. Disposing the client disposes its own
 * context once.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Caching;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Net.Http;

namespace Autodesk.Dorvanex.Net
{
    public abstract class WebServiceClient : IWebServiceClient, IDisposable
    {
        private bool _disposed;
        /// <summary>
        /// This may be null. InvokeAsync then builds a new HttpClientProvider from the
        /// configuration and endpoint on every call.
        /// </summary>
        protected readonly IHttpClientProvider _provider;

        [Obsolete("For performance reasons this constructor should not be used, please inject an `IObjectCache` instance, note if you have a heirarchical IObjectCache registration this will use the cache from the passed context not from the created child context.")]
        protected WebServiceClient(IExecutionContext context, IWebServiceClientConfig config) : this(context, config, new NullCredentials(), context?.GetObjectCache())
        {
        }

        [Obsolete("For performance reasons this constructor should not be used, please inject an `IObjectCache` instance, note if you have a heirarchical IObjectCache registration this will use the cache from the passed context not from the created child context.")]
        protected WebServiceClient(IExecutionContext context, IWebServiceClientConfig config, IWebServiceCredentials credentials) : this(context, config, credentials, context?.GetObjectCache())
        {
        }

        /// <summary>
        /// When no credentials are given, a NullCredentials instance takes their place, so the null
        /// check on credentials passes.
        /// </summary>
        protected WebServiceClient(IExecutionContext context, IWebServiceClientConfig config, IObjectCache cache) : this(context, config, new NullCredentials(), cache)
        {
        }

        protected WebServiceClient(IExecutionContext context, IWebServiceClientConfig config, IWebServiceCredentials credentials, IObjectCache cache) : this(context, config, credentials, cache, null)
        {
        }

        /// <summary>
        /// The context must be non-null, because its CreateChildContext is called directly.
        /// </summary>
        protected WebServiceClient(IExecutionContext context, IWebServiceClientConfig config, IWebServiceCredentials credentials, IObjectCache cache, IHttpClientProvider provider)
        {
            Guard.IsNull(config, "config");
            Guard.IsNull(credentials, "credentials");

            Configuration = config;
            Context = context.CreateChildContext();
            Credentials = credentials;
            DefaultSigner = new NullRequestSigner();
            ObjectCache = cache;
            _provider = provider;
            // Initialize runs last, so an override can read Configuration, Context, Credentials
            // and ObjectCache. It still runs before the body of any derived constructor.
            Initialize();
        }

        public IExecutionContext Context { get; private set; }
        public IObjectCache ObjectCache { get; set; }

        protected IWebServiceCredentials Credentials { get; set; }
        protected IWebServiceRequestSigner DefaultSigner { get; set; }

        public event EventHandler<BeforeRequestEventArgs> BeforeRequest;
        public event EventHandler<AfterResponseEventArgs> AfterResponse;

        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Tags the per-call log item with the token from the fixed credentials, when there is one,
        /// and with the service name as the tenant.
        /// </summary>
        protected virtual void InitializeLogItem(LogItem logItem)
        {
            if (!string.IsNullOrWhiteSpace(Credentials.GetFixedCredentials().Token))
            {
                logItem.SetContextIdentity(Credentials.GetFixedCredentials().Token, true);
            }

            logItem.SetContextTenant(Configuration.ServiceName, true);
        }

        protected IWebServiceClientConfig Configuration { get; set; }

        /// <summary>
        /// Sends one request: raises BeforeRequest, marshals the request, signs it with the given
        /// signer (else the default one) and the client's credentials, sends it with the configured
        /// retries through the provider's client, unmarshals the response (error bodies included),
        /// and raises AfterResponse. A request that asks for it is answered from, or kept in, the
        /// object cache.
        /// </summary>
        protected async Task<TResponse> InvokeAsync<TRequest, TResponse>(TRequest request,
            IMarshaller<TRequest, IRequestMetadata> requestMarshaller,
            IMarshaller<HttpResponseMessage, TResponse> responseMarshaller,
            IWebServiceRequestSigner signer = null,
            CancellationToken cancellationToken = default(CancellationToken))
            where TRequest : WebServiceRequest
            where TResponse : WebServiceResponse
        {
            Guard.IsNull(request, nameof(request));
            // The per-call context is disposed when the call ends, whether it returns from the
            // cache, returns normally or throws.
            using (var context = Context.CreateChildContext())
            {
                request.Metadata.Context = context;
                InitializeLogItem(context.GetLogItem());
                OnRaiseBeforeRequestEvent(context, request);

                var metadata = await requestMarshaller.MarshalAsync(request).ConfigureAwait(false);
                // An endpoint set by the request marshaller takes priority. Otherwise the
                // configured endpoint is used, and that may itself be null.
                metadata.Endpoint = metadata.Endpoint ?? Configuration.GetEndpoint();
                // Signing runs before the cache lookup, so the cache key is built from the
                // metadata as it stands after signing.
                await (signer ?? DefaultSigner).SignAsync(metadata, Configuration, Credentials.GetFixedCredentials()).ConfigureAwait(false);

                string cacheKey = null;
                // The cache is used only when one is set and the request asks to read or write it.
                // A request that only writes skips the lookup but still gets a key.
                if (ObjectCache != null && (request.CacheResponse || request.UseCachedResponse))
                {
                    var keys = new RestServiceRequestKeyGenerator();
                    // With CachePerUser the key is generated from the metadata and the per-call
                    // context; without it, from the metadata alone.
                    cacheKey = request.CachePerUser ? keys.GeneratePerUserKey(metadata, context) : keys.GenerateKey(metadata);
                    var cached = request.UseCachedResponse ? ObjectCache.Get<TResponse>(cacheKey) : null;
                    if (cached != null)
                    {
                        // A cache hit still raises AfterResponse, but it skips the send and leaves
                        // Request on the cached response untouched.
                        OnRaiseAfterResponseEvent(context, cached);
                        return cached;
                    }
                }

                // The id comes from the request's metadata or is a new GUID. The same id is passed
                // to every retry attempt.
                var requestId = request.Metadata.RequestId ?? Guid.NewGuid().ToString();
                // This drops the request-id header from the marshalled metadata, and the id is
                // passed to HttpRequestMarshaller instead.
                metadata.Headers.Remove("x-ads-request-id");
                var client = (_provider ?? new HttpClientProvider(Configuration, metadata.Endpoint, null)).GetHttpClient();
                // The factory builds a new HttpRequestMessage for each attempt, because a message
                // that has been sent can't be sent again. All attempts share the same per-call
                // context.
                var httpResponse = await client.SendWithRetryAsync(async () =>
                {
                    var message = await new HttpRequestMarshaller(requestId).MarshalAsync(metadata).ConfigureAwait(false);
                    message.SetExecutionContext(context);
                    return message;
                }, HttpCompletionOption.ResponseContentRead, Configuration.RetryOptions, cancellationToken).ConfigureAwait(false);

                var response = await responseMarshaller.MarshalAsync(httpResponse).ConfigureAwait(false);
                response.Request = request;
                // Only successful HTTP responses are stored, and they expire after
                // CachedResponseExpiration. Error responses are still unmarshalled and returned
                // but are not cached.
                if (cacheKey != null && request.CacheResponse && httpResponse.IsSuccessStatusCode)
                {
                    ObjectCache.Set(cacheKey, response, request.CachedResponseExpiration);
                }

                OnRaiseAfterResponseEvent(context, response);
                return response;
            }
        }

        protected virtual void OnRaiseBeforeRequestEvent(IExecutionContext context, WebServiceRequest request)
        {
            // The handler is copied to a local first, so a handler removed on another thread
            // between the check and the call can't lead to a call on null.
            var eh = BeforeRequest;
            if (eh != null)
            {
                var e = new BeforeRequestEventArgs(context, request);
                eh(this, e);
            }
        }

        protected virtual void OnRaiseAfterResponseEvent(IExecutionContext context, WebServiceResponse response)
        {
            var eh = AfterResponse;
            if (eh != null)
            {
                var e = new AfterResponseEventArgs(context, response);
                eh(this, e);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag means repeated Dispose calls dispose the context only once. The disposing
            // argument is not checked.
            if (!_disposed)
            {
                Context.Dispose();
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
