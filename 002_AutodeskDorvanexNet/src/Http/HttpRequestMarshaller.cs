/*
 * Builds an HttpRequestMessage from request metadata, tagging every request with the id given at
 * construction.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net.Http
{
    internal class HttpRequestMarshaller : IMarshaller<IRequestMetadata, HttpRequestMessage>
    {
        public HttpRequestMarshaller(object requestId)
        {
            RequestId = requestId;
        }

        public object RequestId { get; private set; }

        public Task<HttpRequestMessage> MarshalAsync(IRequestMetadata input)
        {
            HttpRequestMessage request = new HttpRequestMessage();
            request.Method = input.Method;
            request.RequestUri = input.RequestUri;

            // The id header goes on before the caller's headers, and RequestId must be non-null
            // for ToString to succeed.
            request.Headers.Add("x-ads-request-id", RequestId.ToString());

            foreach (var kvp in input.Headers)
            {
                request.Headers.Add(kvp.Key, kvp.Value);
            }

            // Content headers can only be attached to request.Content, so with null Content any
            // ContentHeaders entries are ignored.
            if (input.Content != null)
            {
                request.Content = input.Content;

                foreach (var kvp in input.ContentHeaders)
                {
                    request.Content.Headers.Add(kvp.Key, kvp.Value);
                }
            }

            // Nothing is awaited, so the caller gets an already-completed task.
            return Task.FromResult(request);
        }
    }
}
