using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Revit.Config.Client
{
    /// <summary>
    /// An interface for httpClient and httpResult
    /// </summary>
    public interface IHttpClientWrapper: IDisposable
    {
        /// <summary>
        /// A method for making http request GetAsync.
        /// </summary>
        /// <param name="requestUri">Uri of revit rcm json</param>
        /// <param name="cancellationToken">Cancels the request.</param>
        /// <returns>T Task</returns>
        Task<HttpResponseMessage> GetAsync(Uri requestUri, CancellationToken cancellationToken = default);

        /// <summary>
        /// Get CheckSum Header property
        /// </summary>
        /// <returns>CheckSum header</returns>
        string GetCheckSumHeader();

        /// <summary>
        /// Gets and sets HttpResponseMessage
        /// </summary>
        HttpResponseMessage HttpResult { get; set; }
    }
}
