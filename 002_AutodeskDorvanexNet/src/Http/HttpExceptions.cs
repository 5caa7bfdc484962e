using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// A collection of helpful methods for generating common <see cref="HttpStatusCode"/> <see cref="Exception"/>s.
    /// </summary>
    public static class HttpExceptions
    {
        /// <summary>
        /// Creates a <see cref="Exception"/> with a <see cref="HttpResponseMessage"/> based on <see cref="HttpStatusCode.BadRequest"/>.
        /// </summary>
        /// <param name="request">The request to associate with the response.</param>
        /// <param name="reason">The reason phrase sent to the client in the HTTP response.</param>
        /// <returns></returns>
        public static Exception BadRequest(HttpRequestMessage request, string reason = null)
        {
            // Callers must throw the returned exception themselves; these helpers only build it.
            return CreateHttpResponseException(request, HttpStatusCode.BadRequest, reason);
        }

        /// <summary>
        /// Creates a <see cref="Exception"/> with a <see cref="HttpResponseMessage"/> based on <see cref="HttpStatusCode.Forbidden"/>.
        /// </summary>
        /// <param name="request">The request to associate with the response.</param>
        /// <param name="reason">The reason phrase sent to the client in the HTTP response.</param>
        /// <returns></returns>
        public static Exception Forbidden(HttpRequestMessage request, string reason)
        {
            // Unlike the other helpers, the reason has no default here and must be passed, though
            // null still falls back to the default phrase.
            return CreateHttpResponseException(request, HttpStatusCode.Forbidden, reason);
        }

        /// <summary>
        /// Creates a <see cref="Exception"/> with a <see cref="HttpResponseMessage"/> based on <see cref="HttpStatusCode.InternalServerError"/>.
        /// </summary>
        /// <param name="request">The request to associate with the response.</param>
        /// <param name="reason">The reason phrase sent to the client in the HTTP response.</param>
        /// <returns></returns>
        public static Exception InternalServerError(HttpRequestMessage request, string reason = null)
        {
            return CreateHttpResponseException(request, HttpStatusCode.InternalServerError, reason);
        }

        /// <summary>
        /// Creates a <see cref="Exception"/> with a <see cref="HttpResponseMessage"/> based on <see cref="HttpStatusCode.NotFound"/>.
        /// </summary>
        /// <param name="request">The request to associate with the response.</param>
        /// <param name="reason">The reason phrase sent to the client in the HTTP response.</param>
        /// <returns></returns>
        public static Exception NotFound(HttpRequestMessage request, string reason = null)
        {
            return CreateHttpResponseException(request, HttpStatusCode.NotFound, reason);
        }

        /// <summary>
        /// Creates a <see cref="Exception"/> with a <see cref="HttpResponseMessage"/> based on <see cref="HttpStatusCode.Unauthorized"/>.
        /// </summary>
        /// <param name="request">The request to associate with the response.</param>
        /// <param name="reason">The reason phrase sent to the client in the HTTP response.</param>
        /// <returns></returns>
        public static Exception Unauthorized(HttpRequestMessage request, string reason = null)
        {
            return CreateHttpResponseException(request, HttpStatusCode.Unauthorized, reason);
        }

        /// <summary>
        /// Creates a <see cref="Exception"/> with a <see cref="HttpResponseMessage"/> based on <see cref="HttpStatusCode.UnsupportedMediaType"/>.
        /// </summary>
        /// <param name="request">The request to associate with the response.</param>
        /// <param name="reason">The reason phrase sent to the client in the HTTP response.</param>
        /// <returns></returns>
        public static Exception UnsupportedMediaType(HttpRequestMessage request, string reason = null)
        {
            return CreateHttpResponseException(request, HttpStatusCode.UnsupportedMediaType, reason);
        }

        /// <summary>
        /// Creates a <see cref="HttpResponseException"/> with a <see cref="HttpResponseMessage"/> for the given <see cref="HttpStatusCode"/>.
        /// </summary>
        /// <param name="request">The request to associate with this response.</param>
        /// <param name="statusCode">The HTTP status code for the response.</param>
        /// <param name="reason">The reason phrase sent to the client in the HTTP response.</param>
        /// <returns></returns>
        public static HttpResponseException CreateHttpResponseException(HttpRequestMessage request, HttpStatusCode statusCode, string reason = null)
        {
            // The response goes through the request's content negotiation and configuration, so
            // the request must come from the Web API pipeline; a null request fails here.
            HttpResponseMessage response = request.CreateResponse(statusCode);

            // A null, empty or whitespace reason keeps the default reason phrase for the status
            // code rather than sending a blank one.
            if (!string.IsNullOrWhiteSpace(reason))
            {
                response.ReasonPhrase = reason;
            }

            // Throwing the returned exception from a controller makes Web API send this response
            // as it is instead of a generic 500.
            return new HttpResponseException(response);
        }
    }
}
