using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     A message handler that is used to limit how many requests at a time are sent to the external resource
    /// </summary>
    public class HttpThrottlingHandler : DelegatingHandler
    {
        private SemaphoreSlim _semaphore;

        public HttpThrottlingHandler(int maxConcurrentRequests)
        {
            // Zero or negative limits are rejected, since no request could ever enter.
            Guard.IsTrue((maxConcurrentRequests <= 0), "maxConcurrentRequests must be positive");

            _semaphore = new SemaphoreSlim(maxConcurrentRequests);
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // A cancelled wait throws before the try block is entered, so Release never runs
            // without a matching acquire.
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                // The slot is released even when the inner call throws or is cancelled.
                _semaphore.Release();
            }
        }
    }
}
