/*
 * Collects HTTP requests for a short delay and sends them as one multipart/mixed POST, then gives
 * each caller its own response. Add queues a request with a TaskCompletionSource and returns that
 * source, or null once the batch is full, closed or disposed. Reaching the size limit cancels
 * fullTokenSource, ending the wait in SendAsync early. The first SendAsync call waits, runs the
 * callback, closes adding, posts the batch and matches response parts to requests by position. Any
 * failure is set on every request still pending, and Cleanup disposes the collection and token
 * source.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net.Http
{
  public class HttpRequestMessageBatch
  {
    public class ContentTypeMismatchException : Exception
    {
      public ContentTypeMismatchException()
      {
      }

      public ContentTypeMismatchException(string message) : base(message)
      {
      }

      public ContentTypeMismatchException(string message, Exception innerException) : base(message, innerException)
      {
      }

      protected ContentTypeMismatchException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
      {
      }
    }

    public class MessageCountMismatchException : Exception
    {
      public MessageCountMismatchException()
      {
      }

      public MessageCountMismatchException(string message) : base(message)
      {
      }

      public MessageCountMismatchException(string message, Exception innerException) : base(message, innerException)
      {
      }

      protected MessageCountMismatchException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
      {
      }
    }

    /// <summary>
    /// The collection's order is both the order of parts sent and the order responses are matched
    /// in.
    /// </summary>
    private readonly BlockingCollection<Tuple<HttpRequestMessage, TaskCompletionSource<HttpResponseMessage>>> Messages;
    private readonly CancellationTokenSource fullTokenSource = new CancellationTokenSource();
    private bool scheduled;
    private bool cleanedUp;

    private readonly TimeSpan delay;
    private readonly Action callback;
    private readonly Uri endpoint;
    private readonly Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> sendAsync;
    private readonly int maxBatchSize;
    private readonly object scheduleLock;
    /// <summary>
    /// Completed after the callback runs, releasing WaitForCallbackCompletionAsync.
    /// </summary>
    private readonly TaskCompletionSource<bool> callbackCalled;

    public HttpRequestMessageBatch(TimeSpan delay, int maxBatchSize, Uri endpoint, Action callback, Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> sendAsync)
    {
        Guard.IsNull(endpoint, "endpoint");
        Guard.IsNull(sendAsync, "sendAsync");
        // The delay is rounded to whole milliseconds before the zero check, so 0.4 ms becomes 0.
        Guard.IsZero(Convert.ToInt32(delay.TotalMilliseconds), "delay");
        Guard.IsTrue(maxBatchSize <= 0, "maxBatchSize");

        this.Messages = new BlockingCollection<Tuple<HttpRequestMessage, TaskCompletionSource<HttpResponseMessage>>>();
        this.delay = delay;
        this.callback = callback;
        this.endpoint = endpoint;
        this.sendAsync = sendAsync;
        this.maxBatchSize = maxBatchSize;
        this.scheduleLock = new object();
        this.callbackCalled = new TaskCompletionSource<bool>();
    }

    public async Task WaitForCallbackCompletionAsync()
    {
        await this.callbackCalled.Task.ConfigureAwait(false);
    }

    /// <summary>
    /// A null result with a null addedBatch means the request is not in this batch, and this batch
    /// will not send it.
    /// </summary>
    public TaskCompletionSource<HttpResponseMessage> Add(HttpRequestMessage message, out HttpRequestMessageBatch addedBatch)
    {
        addedBatch = null;
        if (this.cleanedUp)
            return null;

        try {
            // Example with maxBatchSize 3: with three requests queued, a fourth call sees Count 3,
            // cancels the token and returns null without queuing.
            if (this.Messages.Count >= this.maxBatchSize) {
                // We've reached max batch size
                fullTokenSource.Cancel();       // Trigger schedule task to run batch ASAP
                return null;
            }
            if (this.Messages.IsAddingCompleted) { // Have already triggered send for this batch
                return null;
            }
        }
        catch(System.ObjectDisposedException) {
            return null;
        }

        var response = new TaskCompletionSource<HttpResponseMessage>();
        var tuple = new Tuple<HttpRequestMessage, TaskCompletionSource<HttpResponseMessage>>(message, response);

        try {
            if(this.Messages.TryAdd(tuple)) {
                addedBatch = this;
                return response;
            }
            else
                return null;
        }
        catch(InvalidOperationException ex) {
            if(ex is System.ObjectDisposedException)
                return null;

            try {
                if(this.Messages.IsAddingCompleted)
                    return null;
            }
            catch(System.ObjectDisposedException) {
                return null;
            }

            throw;
        }
    }

    /// <summary>
    /// Only the first call sends; later or concurrent callers return without waiting, so results
    /// reach callers through the sources returned by Add.
    /// </summary>
    public async Task SendAsync()
    {
        // Only want to set up the schedule task once
            if(!this.scheduled) {
            lock(this.scheduleLock) {
                // Rechecked under the lock so two callers that both passed the outer check cannot
                // both schedule the send.
                if(this.scheduled)
                    return;

                this.scheduled = true;
            }

            try {
                // Cancellation by a full batch is swallowed, so sending proceeds either way.
                await Task.Delay(this.delay, this.fullTokenSource.Token).ConfigureAwait(false);
            } catch(TaskCanceledException tce) { }

            try {
                this.callback?.Invoke();
                this.callbackCalled.SetResult(true);
                // Closing adding freezes the queue, so the count, the multipart body and the
                // positional matching below all see the same requests in the same order.
                this.Messages.CompleteAdding();
                // An empty batch sends nothing; the finally block still runs Cleanup.
                if(this.Messages.Count == 0)
                    return;

                var multipartMessage = BuildMultipartMessage(endpoint);
                HttpResponseMessage response = await sendAsync(multipartMessage, default(CancellationToken)).ConfigureAwait(false);

                if(!response.IsSuccessStatusCode)
                    throw HttpExceptions.CreateHttpResponseException(multipartMessage, response.StatusCode, "multipart message unsuccessful");

                var batchContents = response.Content.IsMimeMultipartContent() ? (await response.Content.ReadAsMultipartAsync().ConfigureAwait(false))?.Contents : null;
                if(batchContents == null)
                    throw new ContentTypeMismatchException("Did not receive parseable multipart content in response");

                var messageCount = Messages.Count;
                // Example: sending 3 requests and receiving 2 parts throws "Sent 3 messages,
                // received 2 responses", which the catch sets on all 3 requests.
                if(batchContents.Count != messageCount)
                    throw new MessageCountMismatchException($"Sent {messageCount} messages, received {batchContents.Count} responses");

                var readTasks = batchContents.Select((content) => content.ReadAsHttpResponseMessageAsync());
                var contents = await Task.WhenAll(readTasks).ConfigureAwait(false);

                foreach(var x in this.Messages.Zip(contents, (req, resp) => new { RequestTuple = req, Response = resp })) {
                    // Each response is given the request it was matched to by position.
                    x.Response.RequestMessage = x.RequestTuple.Item1;
                    x.RequestTuple.Item2.SetResult(x.Response);
                }
            } catch(Exception ex) {
                // TrySetException leaves requests that already have a response untouched.
                foreach(var request in this.Messages.Select(x => x.Item2))
                    request.TrySetException(ex);
            } finally {
                Cleanup();
            }
        }
    }

    private HttpRequestMessage BuildMultipartMessage(Uri multipartEndpoint)
    {
        // A new GUID in the boundary gives each batch a distinct part separator.
        var content = new MultipartContent("mixed", $"batch_{Guid.NewGuid()}");
        foreach(var httpRequestMessageTuple in this.Messages) {
            // Each request becomes an application/http part holding its request line, headers and
            // body.
            var requestContent = new HttpMessageContent(httpRequestMessageTuple.Item1);
            content.Add(requestContent);
        }
        return new HttpRequestMessage(HttpMethod.Post, multipartEndpoint) { Content = content };
    }

    private void Cleanup()
    {
        this.cleanedUp = true;
        this.Messages.Dispose();
        this.fullTokenSource.Dispose();
    }
  }
}
