using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// A http message handler that handles batching requests.
    /// </summary>
    public class HttpBatchingHandler : DelegatingHandler
    {
        /// <summary>
        /// The time to wait for more requests.
        /// </summary>
        private readonly TimeSpan delay;

        /// <summary>
        /// The endpoint for the batch request.
        /// </summary>
        private readonly Uri batchEndpoint;

        /// <summary>
        /// The active batch.
        /// </summary>
        private volatile HttpRequestMessageBatch batch;

        /// <summary>
        /// The maxiumm amount of request for each batch.
        /// </summary>
        private readonly int maxBatchSize;

        /// <summary>
        /// Creates a new <see cref="HttpBatchingHandler"/>.
        /// </summary>
        /// <param name="delay">The time to wait for more requests.</param>
        /// <param name="maxBatchSize">The maxiumm amount of request for each batch.</param>
        /// <param name="batchEndpoint">The endpoint for the batch request.</param>
        public HttpBatchingHandler(TimeSpan delay, int maxBatchSize, Uri batchEndpoint)
        {
            this.delay = delay;
            this.batchEndpoint = batchEndpoint;
            this.maxBatchSize = maxBatchSize;

            CreateNewBatch();
        }

        /// <summary>
        /// Creates a new batch and configures it.
        /// </summary>
        private void CreateNewBatch()
        {
            // Each batch receives CreateNewBatch so it can install its successor, and
            // base.SendAsync so it can send past this handler.
            batch = new HttpRequestMessageBatch(delay, maxBatchSize, batchEndpoint, CreateNewBatch, base.SendAsync);
        }

        /// <inheritdoc/>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // This keeps a snapshot of the batch, because the field can be replaced by another
            // request at any time.
            var myBatch = batch;

            var tcs = batch.Add(request, out var batchToSend);
            // A null result means the batch no longer accepts requests. The request waits for that
            // batch's callback, which installs a new batch, and then retries on the current one.
            while (tcs == null)
            {
                await myBatch.WaitForCallbackCompletionAsync().ConfigureAwait(false);
                myBatch = batch;
                tcs = batch.Add(request, out batchToSend);
            }

            // Awaiting the batch returned by Add lets this request take part in sending it.
            await batchToSend.SendAsync().ConfigureAwait(false);

            // The individual response arrives through the completion source once the batch result
            // is split up.
            return await tcs.Task.ConfigureAwait(false);
        }
    }
}
