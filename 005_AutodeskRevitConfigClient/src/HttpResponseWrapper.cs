using System.Net.Http;

namespace Autodesk.Revit.Config.Client
{
    /// <summary>
    /// A wrapper class for HttpResponseMessage, use for checksum validation
    /// </summary>
    internal class HttpResponseWrapper
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="httpClientWrapper">Http client wrapper</param>
        public HttpResponseWrapper(IHttpClientWrapper httpClientWrapper)
        {
            if (httpClientWrapper == null)
            {
                throw new System.ArgumentNullException(nameof(httpClientWrapper));
            }

            mHttpClientWrapper = httpClientWrapper;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get Http response
        /// </summary>
        /// <returns>Http response message</returns>
        public HttpResponseMessage GetHttpResponse()
        {
            // This returns whatever response the wrapped client holds right now. A later GET
            // replaces it, so a wrapper kept across retries sees the latest response, not the one
            // it was built for.
            return mHttpClientWrapper.HttpResult;
        }

        /// <summary>
        /// Get CheckSum Header property
        /// </summary>
        /// <returns>CheckSum header</returns>
        public string GetCheckSumHeader()
        {
            // The call is passed through to the wrapped client, so it reads the header of that
            // client's current response and throws if the header is absent.
            return mHttpClientWrapper.GetCheckSumHeader();
        }

        #endregion

        #region Private Data Member

        private readonly IHttpClientWrapper mHttpClientWrapper;

        #endregion
    }
}
