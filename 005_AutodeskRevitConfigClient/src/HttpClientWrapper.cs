using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Revit.Config.Client
{
    /// <summary>
    /// A wrapper as an interface for httpClient and httpResult
    /// </summary>
    internal class HttpClientWrapper : IHttpClientWrapper
    {
        #region Private Data Member

        private readonly HttpClient mHttpClient;

        // Flag: Has Dispose already been called?
        bool disposedValue = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="httpClient">httpClient</param>
        public HttpClientWrapper(HttpClient httpClient)
        {
            if (httpClient == null)
            {
                throw new ArgumentNullException(nameof(httpClient));
            }

            mHttpClient = httpClient;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Send Get Asynchronous request.
        /// </summary>
        /// <param name="requestUri">Uri of revit rcm json</param>
        /// <param name="cancellationToken">Cancels the request.</param>
        /// <returns>Task</returns>
        public Task<HttpResponseMessage> GetAsync(Uri requestUri, CancellationToken cancellationToken = default)
        {
            return mHttpClient.GetAsync(requestUri, cancellationToken);
        }

        /// <summary>
        /// Get CheckSum Header property
        /// </summary>
        /// <returns>CheckSum header</returns>
        public string GetCheckSumHeader()
        {
            // HttpResult must be set by a GET before this is called. Headers.GetValues throws
            // InvalidOperationException when the header is absent, so a response without the
            // checksum header fails here rather than returning null.
            return HttpResult.Headers.GetValues(AwsEnvironment.ChecksumHeader).First();
        }

        /// <summary>
        /// Gets and sets HttpResponseMessage
        /// </summary>
        public HttpResponseMessage HttpResult { get; set; }

        #endregion

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue && disposing)
            {
                // The stored response is disposed along with the client, so any response read
                // after Dispose is no longer usable.
                HttpResult?.Dispose();
                mHttpClient?.Dispose();

                // The flag is set only when disposing is true, so a call with false leaves both
                // objects alive and a later Dispose(true) still releases them.
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put clean-up code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
