using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net.Http
{

    /// <summary>
    ///     An http handler that is used to implement a fixed timeout for requests.
    /// </summary>
    public class HttpSimpleTimeoutHandler : DelegatingHandler
    {
        private readonly TimeSpan _timeout;

        public HttpSimpleTimeoutHandler(TimeSpan timeout)
        {
            _timeout = timeout;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
                                                                     CancellationToken cancellationToken)
        {
            // abortCts cancels the outgoing call and follows the caller's token; cts cancels only
            // the delay timer, so a caller's cancellation ends the call, not the timer.
            using (var abortCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                using (var cts = new CancellationTokenSource())
                {
                    var responseTask = base.SendAsync(request, abortCts.Token);
                    var timeoutTask = Task.Delay(_timeout, cts.Token);

                    if (await Task.WhenAny(responseTask, timeoutTask).ConfigureAwait(false) == responseTask)
                    {
                        // This stops the timer once the response wins the race.
                        cts.Cancel();
                        return await responseTask.ConfigureAwait(false);
                    }

                    // On timeout the inner call is aborted and a 504 Gateway Timeout is returned
                    // in its place.
                    abortCts.Cancel();
                    return request.CreateResponse(HttpStatusCode.GatewayTimeout);
                }
            }
        }
    }
}
