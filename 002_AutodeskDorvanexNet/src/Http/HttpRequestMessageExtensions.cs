using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// Common extensions to the <see cref="HttpRequestMessage"/> type.
    /// </summary>
    public static class HttpRequestMessageExtensions
    {
        private const string HttpContextProperty = "MS_HttpContext";
        private const string HttpRequestNameProperty = "X_ADS_RequestName";
        private const string HttpExecutionContextProperty = "X_ADS_ExecutionContext";

        /// <summary>
        /// Creates a new <see cref="HttpStatusCode.Created"/> <see cref="HttpResponseMessage"/>.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="request">The request to associate with the response.</param>
        /// <param name="value">The value to serialize and send in the response body.</param>
        /// <param name="location">The location the instance was successfully created</param>
        /// <returns></returns>
        public static HttpResponseMessage CreateCreatedResponse<T>(this HttpRequestMessage request, T value, System.Uri location)
        {
            var response = request.CreateResponse(HttpStatusCode.Created, value);
            response.Headers.Location = location;

            return response;
        }

        /// <summary>
        /// Gets the <see cref="IExecutionContext"/> associated with the <see cref="HttpRequestMessage"/>.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static IExecutionContext GetExecutionContext(this HttpRequestMessage request)
        {
            IExecutionContext executionContext = null;
            // A missing entry or a value of another type both yield null.
            if (request.Properties.TryGetValue(HttpExecutionContextProperty, out object context))
            {
                executionContext = context as IExecutionContext;
            }

            return executionContext;
        }

        /// <summary>
        /// Gets the request name for the <see cref="HttpRequestMessage"/>.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string GetRequestName(this HttpRequestMessage request)
        {
            string name = null;
            if (request.Properties.TryGetValue(HttpRequestNameProperty, out object value))
            {
                name = value as string;
            }

            return name;
        }

        /// <summary>
        /// Sets the <see cref="IExecutionContext"/> for the <see cref="HttpRequestMessage"/>.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="context"></param>
        public static void SetExecutionContext(this HttpRequestMessage request, IExecutionContext context)
        {
            // A null context is rejected so that GetExecutionContext never finds a null stored
            // under the key.
            Guard.IsNull(context, $"{nameof(IExecutionContext)}");

            request.Properties[HttpExecutionContextProperty] = context;
        }

        /// <summary>
        /// Sets a request friendly name for the <see cref="HttpRequestMessage"/>.
        /// </summary>
        /// <param name="request">The <see cref="HttpRequestMessage"/> this name is associated with.</param>
        /// <param name="name">The friendly name.</param>
        public static void SetRequestName(this HttpRequestMessage request, string name)
        {
            // A null name is stored as given; GetMetricsName then falls back to the method.
            request.Properties[HttpRequestNameProperty] = name;
        }
    }
}
