using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Net;
using Autodesk.Dorvanex.Net.Http;
using Xunit;

namespace Backend.Tests.Net
{
    public class HttpPipelineTests
    {
        /// <summary>
        /// LoopbackServer closes the response after the handler returns, so this helper only writes
        /// the status and body.
        /// </summary>
        private static void Text(HttpListenerContext context, int status, string text)
        {
            context.Response.StatusCode = status;
            var body = Encoding.UTF8.GetBytes(text);
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        private static HttpClient ClientFor(LoopbackServer server, Action<WebServiceClientConfig> configure, Uri batchEndpoint = null)
        {
            var config = new LoopbackConfig(server.Uri);
            configure(config);
            return new HttpClientProvider(config, server.Uri, batchEndpoint).GetHttpClient();
        }

        [Fact]
        public async Task TransientStatusIsRetriedUntilSuccess()
        {
            var calls = 0;
            // The first call gets 503 and later ones get 200. Interlocked is used because handlers
            // run concurrently.
            using var server = new LoopbackServer(context => Text(context, Interlocked.Increment(ref calls) == 1 ? 503 : 200, "ok"));
            using var client = new HttpClient();

            // The first argument counts retries after the first call. Here the second call already
            // succeeds.
            var response = await client.GetWithRetryAsync(new Uri(server.Uri, "thing"), new RetryOptions(2, TimeSpan.FromMilliseconds(10)));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(2, calls);
        }

        [Fact]
        public async Task StatusOutsideTheRetryRulesIsReturnedAtOnceAndExhaustedRetriesReturnTheLastFailure()
        {
            var calls = new Dictionary<string, int> { { "/missing", 0 }, { "/down", 0 }, { "/conflict", 0 } };
            using var server = new LoopbackServer(context =>
            {
                var path = context.Request.Url.AbsolutePath;
                lock (calls) calls[path]++;
                // 404 is returned at once; 500 and 409 count as worth retrying.
                Text(context, path == "/missing" ? 404 : path == "/down" ? 500 : 409, "");
            });
            using var client = new HttpClient();
            // A first argument of 2 allows 3 calls in total, and 1 allows 2.
            var exponential = new RetryOptions(2, TimeSpan.Zero, TimeSpan.FromMilliseconds(20), TimeSpan.FromMilliseconds(5));
            var progressive = new RetryOptions(1, TimeSpan.FromMilliseconds(5), TimeSpan.FromMilliseconds(5));

            var missing = await client.GetWithRetryAsync(new Uri(server.Uri, "missing"), exponential);
            var down = await client.PutAsJsonWithRetryAsync(new Uri(server.Uri, "down"), new { a = 1 }, exponential);
            var conflict = await client.DeleteWithRetryAsync(new Uri(server.Uri, "conflict"), progressive);

            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Equal(1, calls["/missing"]);
            Assert.Equal(HttpStatusCode.InternalServerError, down.StatusCode);
            // After the retries run out, the last failure is returned, not thrown.
            Assert.Equal(3, calls["/down"]);
            Assert.Equal(HttpStatusCode.Conflict, conflict.StatusCode);
            Assert.Equal(2, calls["/conflict"]);
            // Null options are refused before any call is made.
            await Assert.ThrowsAsync<ArgumentNullException>(() => client.GetWithRetryAsync(server.Uri, (RetryOptions)null));
        }

        /// <summary>
        /// Reports nothing as transient, so no response is ever retried.
        /// </summary>
        private class NeverTransient : Microsoft.Practices.TransientFaultHandling.ITransientErrorDetectionStrategy
        {
            public bool IsTransient(Exception ex) => false;
        }

        [Fact]
        public async Task CallersDetectionStrategyDecidesWhetherToRetry()
        {
            var calls = 0;
            using var server = new LoopbackServer(context => { Interlocked.Increment(ref calls); Text(context, 503, ""); });
            using var client = new HttpClient();
            var strategies = new[]
            {
                new RetryOptions(2, TimeSpan.Zero, TimeSpan.FromMilliseconds(20), TimeSpan.FromMilliseconds(5)),
                new RetryOptions(2, TimeSpan.FromMilliseconds(5)),
                new RetryOptions(2, TimeSpan.FromMilliseconds(5), TimeSpan.FromMilliseconds(5))
            };

            // Each of the three kinds of options takes the caller's strategy in place of its own
            // rules.
            foreach (var options in strategies)
            {
                options.TransientErrorDetectionStrategy = new NeverTransient();
                var response = await client.GetWithRetryAsync(server.Uri, options);
                Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
            }
            // One call per options object: a 503 is not retried once the strategy says it is not
            // transient.
            Assert.Equal(3, calls);
        }

        [Fact]
        public async Task DiagnosticsFillTheRequestsLogItem()
        {
            using var server = new LoopbackServer(context => Text(context, 200, "ok"));
            var client = ClientFor(server, c => c.RecordDiagnostics = true);
            using var context = new UnityExecutionContext().CreateChildContext();
            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(server.Uri, "logged"));
            request.Headers.Add(HeaderNames.ContextUser, "user-1");
            request.Headers.Add("X-Trace", "t-1");
            // A port header that is not a number reads back as -1 instead of throwing.
            request.Headers.Add("X-Forwarded-Port", "not-a-port");
            // The log item checked below belongs to this context; the handler fills it.
            request.SetExecutionContext(context);

            var response = await client.SendAsync(request);

            var item = context.GetLogItem();
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("user-1", item.Properties[BaseFacet.ContextUser]);
            Assert.Equal("200", item.Properties[HttpFacet.ResponseCode]);
            Assert.Equal("GET", item.Properties[HttpFacet.Method]);
            Assert.Contains("http", (string)item.Properties[BaseFacet.FacetsIncluded]);
            Assert.True(item.Properties.ContainsKey(BaseFacet.Duration));
            Assert.Contains("X-Trace", (string)item.Properties[HttpFacet.RequestHeaders]);
            Assert.Equal(-1, request.Headers.GetXForwardedPort());

            // A filter that answers true records the request; false leaves it out of the log.
            using var filtered = new HttpClient(new HttpDiagnosticHandler("filtered")
            {
                InnerHandler = new HttpClientHandler(),
                DiagnosticLogFilter = (sent, received) => sent.RequestUri.AbsolutePath == "/kept"
            });
            // A fresh context per call keeps the kept and dropped log items apart.
            LogItem Send(string path)
            {
                using var child = new UnityExecutionContext().CreateChildContext();
                var message = new HttpRequestMessage(HttpMethod.Get, new Uri(server.Uri, path));
                message.SetExecutionContext(child);
                filtered.SendAsync(message).Wait();
                return child.GetLogItem();
            }
            Assert.True(Send("kept").Properties.ContainsKey(BaseFacet.Duration));
            // The filter returned false for this path, so nothing was recorded, not even the
            // duration.
            Assert.False(Send("dropped").Properties.ContainsKey(BaseFacet.Duration));
        }

        [Fact]
        public async Task BatchingSendsOneMultipartPostAndSplitsTheReplies()
        {
            // Counts the batch POSTs. Each part is read as a request, and the replies keep the
            // order of the parts.
            var posts = 0;
            using var server = new LoopbackServer(context =>
            {
                Interlocked.Increment(ref posts);
                var content = new StreamContent(context.Request.InputStream);
                content.Headers.ContentType = MediaTypeHeaderValue.Parse(context.Request.ContentType);
                var parts = content.ReadAsMultipartAsync().Result.Contents;
                var reply = new MultipartContent("mixed");
                foreach (var part in parts)
                {
                    var inner = part.ReadAsHttpRequestMessageAsync().Result;
                    reply.Add(new HttpMessageContent(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("reply to " + inner.RequestUri.AbsolutePath) }));
                }
                context.Response.ContentType = reply.Headers.ContentType.ToString();
                reply.CopyToAsync(context.Response.OutputStream).Wait();
            });
            // Requests started within the 200 ms batch timeout are sent together in one POST to
            // the batch endpoint.
            var client = ClientFor(server, c => { c.Batch = true; c.BatchTimeout = TimeSpan.FromMilliseconds(200); }, new Uri(server.Uri, "batch"));

            // All three are started before any is awaited, so they fall into one batch. Replies
            // are matched to requests by position.
            var replies = await Task.WhenAll(new[] { "a", "b", "c" }.Select(async name =>
                await (await client.GetAsync(new Uri(server.Uri, name))).Content.ReadAsStringAsync()));

            Assert.Equal(new[] { "reply to /a", "reply to /b", "reply to /c" }, replies);
            // Three requests went out as a single POST.
            Assert.Equal(1, posts);
        }

        [Fact]
        public async Task BatchReplyWithTheWrongPartCountFailsEveryRequest()
        {
            using var server = new LoopbackServer(context =>
            {
                var reply = new MultipartContent("mixed");
                // Only one part comes back for two requests.
                reply.Add(new HttpMessageContent(new HttpResponseMessage(HttpStatusCode.OK)));
                context.Response.ContentType = reply.Headers.ContentType.ToString();
                reply.CopyToAsync(context.Response.OutputStream).Wait();
            });
            var client = ClientFor(server, c => { c.Batch = true; c.BatchTimeout = TimeSpan.FromMilliseconds(200); }, new Uri(server.Uri, "batch"));

            var calls = new[] { "a", "b" }.Select(name => client.GetAsync(new Uri(server.Uri, name))).ToArray();

            // Every request in the batch fails, not just the one left without a reply part.
            foreach (var call in calls)
            {
                await Assert.ThrowsAsync<HttpRequestMessageBatch.MessageCountMismatchException>(() => call);
            }
        }

        [Fact]
        public async Task BatchReplyWithAFailureStatusFailsEveryRequestWithThatStatus()
        {
            using var server = new LoopbackServer(context => Text(context, 500, "down"));
            var client = ClientFor(server, c => { c.Batch = true; c.BatchTimeout = TimeSpan.FromMilliseconds(200); }, new Uri(server.Uri, "batch"));

            var calls = new[] { "a", "b" }.Select(name => client.GetAsync(new Uri(server.Uri, name))).ToArray();

            foreach (var call in calls)
            {
                // The batch POST itself got a 500, and each request fails carrying that status.
                var failure = await Assert.ThrowsAsync<HttpResponseException>(() => call);
                Assert.Equal(HttpStatusCode.InternalServerError, failure.Response.StatusCode);
            }
        }

        [Fact]
        public async Task ThrottlingKeepsToTheConcurrencyLimit()
        {
            var running = 0;
            // Holds the most handlers seen running at the same time.
            var highest = 0;
            using var server = new LoopbackServer(context =>
            {
                var now = Interlocked.Increment(ref running);
                lock (context.Request) highest = Math.Max(highest, now);
                Thread.Sleep(100);
                Interlocked.Decrement(ref running);
                Text(context, 200, "");
            });
            // With a limit of 1, the four requests must run one after another. The server's 100 ms
            // sleep would show any overlap.
            var client = ClientFor(server, c => { c.Throttle = true; c.MaxConcurrentRequests = 1; });

            await Task.WhenAll(Enumerable.Range(0, 4).Select(i => client.GetAsync(new Uri(server.Uri, "t" + i))));

            Assert.Equal(1, highest);
        }

        [Fact]
        public async Task SimpleTimeoutAnswersGatewayTimeout()
        {
            // The server's 2 s delay is ten times the 200 ms timeout.
            using var server = new LoopbackServer(context => { Thread.Sleep(2000); Text(context, 200, ""); });
            var client = ClientFor(server, c => c.Timeout = TimeSpan.FromMilliseconds(200));

            var response = await client.GetAsync(new Uri(server.Uri, "slow"));

            // The timeout produces a 504 reply instead of an exception.
            Assert.Equal(HttpStatusCode.GatewayTimeout, response.StatusCode);

            // The caller's token cancels at 100 ms, well before the handler's 5 s timeout.
            // Cancellation by the caller throws rather than returning a 504.
            using var cancel = new CancellationTokenSource(TimeSpan.FromMilliseconds(100));
            using var patient = new HttpMessageInvoker(new HttpSimpleTimeoutHandler(TimeSpan.FromSeconds(5)) { InnerHandler = new HttpClientHandler() });
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => patient.SendAsync(new HttpRequestMessage(HttpMethod.Get, new Uri(server.Uri, "slow")), cancel.Token));
        }

        /// <summary>
        /// Keeps the handler that the client registers, so the test can read its Sampling state.
        /// </summary>
        private class CapturingCollector : ITimeoutStateCollector
        {
            public HttpStatisticalTimeoutHandler Handler;
            public void AddTimeoutHandler(HttpStatisticalTimeoutHandler handler) => Handler = handler;
        }

        [Fact]
        public async Task StatisticalTimeoutAnswersGatewayTimeoutOnceTheLatencyIsStable()
        {
            using var server = new LoopbackServer(context =>
            {
                // Fast calls vary, so windows differ a little; the slow one is far beyond them.
                Thread.Sleep(context.Request.Url.AbsolutePath == "/slow" ? 5000 : Random.Shared.Next(10, 40));
                Text(context, 200, "");
            });
            // A window without calls has no percentile, so the server is warmed up first and every
            // window sees calls.
            using (var warmUp = new HttpClient())
            {
                await warmUp.GetAsync(new Uri(server.Uri, "fast"));
            }
            // The 1 h resample timeout keeps a handler from sampling again during the test. With
            // the 300 ms minimum timeout, the 10 to 40 ms calls stay well inside the limit while
            // the 5 s call goes over it.
            HttpClient Client(CapturingCollector collector, int threshold) => ClientFor(server, c =>
            {
                c.StatisticalTimeout = true;
                c.StatisticalTimeoutConfiguration = new HttpStatisticalTimeoutConfiguration
                {
                    Name = "items",
                    SamplingWindowSize = TimeSpan.FromMilliseconds(300),
                    SamplingWindowCount = 1,
                    ResetWindowSize = TimeSpan.FromSeconds(10),
                    ResetWindowCount = 1,
                    StabilizationSampleSize = 3,
                    StabilizationThreshold = threshold,
                    ResampleTimeout = TimeSpan.FromHours(1),
                    MinimumTimeout = TimeSpan.FromMilliseconds(300),
                    Hook = new StatisticalTimeoutHandlerExecutionHook(new Lazy<IMetricsLog>(() => new LogMetricsLog(new ConsoleLog("metrics"))), "items"),
                    TimeoutStateCollector = collector
                };
            });
            // No change of the 99th percentile is below a threshold of 0, so that handler keeps sampling.
            var neverStable = new CapturingCollector();
            var sampling = Client(neverStable, 0);
            // Two seconds covers about six 300 ms windows, more than the 3 samples needed to
            // stabilize.
            for (var until = DateTime.UtcNow.AddSeconds(2); DateTime.UtcNow < until;)
            {
                await sampling.GetAsync(new Uri(server.Uri, "fast"));
            }
            Assert.True(neverStable.Handler.Sampling);

            var collector = new CapturingCollector();
            var client = Client(collector, 99);
            // The deadline bounds the loop if sampling never stops; the assertion below then
            // fails.
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (collector.Handler.Sampling && DateTime.UtcNow < deadline)
            {
                await client.GetAsync(new Uri(server.Uri, "fast"));
            }
            // Sent only after sampling has stopped, so the computed timeout applies to it.
            var response = await client.GetAsync(new Uri(server.Uri, "slow"));

            Assert.False(collector.Handler.Sampling);
            Assert.Equal(HttpStatusCode.GatewayTimeout, response.StatusCode);
        }

        [Fact]
        public void RequestKeysSeparateUsersAndAcceptHeaders()
        {
            var keys = new RestServiceRequestKeyGenerator();
            var metadata = new RequestMetadata { Endpoint = new Uri("http://127.0.0.1/api"), Method = HttpMethod.Get, Path = "items/1" };
            metadata.Parameters["q"] = new HashSet<string> { "x" };
            metadata.Headers["Accept"] = "application/json";

            // The key joins method, endpoint and path, query, and Accept header with "-".
            Assert.Equal("GET-http://127.0.0.1/api/items/1?q=x-application/json", keys.GenerateKey(metadata));
            // A per-user key needs an identity or user header.
            Assert.Throws<InvalidOperationException>(() => keys.GeneratePerUserKey(metadata));
            metadata.Headers["x-ads-ctx-identity"] = "id-7";
            Assert.StartsWith("id-7-GET-", keys.GeneratePerUserKey(metadata));
            metadata.Headers["x-ads-ctx-user"] = "user-3";
            // The user header takes precedence over the identity header.
            Assert.StartsWith("user-3-GET-", keys.GeneratePerUserKey(metadata));

            var message = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/api/items/1?q=x");
            message.Headers.Accept.ParseAdd("application/json");
            // A message and metadata that describe the same request must produce the same key.
            Assert.Equal(keys.GenerateKey(metadata), keys.GenerateKey(message));
        }

        [Fact]
        public void WebApiErrorHelpersCarryStatusAndReason()
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1/items");
            // Web API builds error and created responses from the request's configuration, so one
            // is attached.
            request.SetConfiguration(new HttpConfiguration());

            var notFound = Assert.IsType<HttpResponseException>(HttpExceptions.NotFound(request, "no such item"));
            // A null reason is accepted.
            var forbidden = Assert.IsType<HttpResponseException>(HttpExceptions.Forbidden(request, null));
            var created = request.CreateCreatedResponse(new { id = 1 }, new Uri("http://127.0.0.1/items/1"));

            Assert.Equal(HttpStatusCode.NotFound, notFound.Response.StatusCode);
            Assert.Equal("no such item", notFound.Response.ReasonPhrase);
            Assert.Equal(HttpStatusCode.Forbidden, forbidden.Response.StatusCode);
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            Assert.Equal("/items/1", created.Headers.Location.AbsolutePath);
        }
    }
}
