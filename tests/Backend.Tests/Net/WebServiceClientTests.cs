using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Caching;
using Autodesk.Dorvanex.Net;
using Autodesk.Dorvanex.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests.Net
{
    public class ItemRequest : RestServiceRequest
    {
        public string Name { get; set; }
    }

    public class ItemResponse : RestServiceResponse
    {
        public string Value { get; set; }
    }

    public class ItemRequestMarshaller : RestServiceRequestMarshaller<ItemRequest>
    {
        public override async Task<IRequestMetadata> MarshalAsync(ItemRequest input)
        {
            var metadata = await base.MarshalAsync(input);
            metadata.Method = HttpMethod.Get;
            // The server strips "/items/" from this path and echoes the rest, so Name "a" comes
            // back as "a!".
            metadata.Path = "items/" + input.Name;
            return metadata;
        }
    }

    public class ItemResponseMarshaller : RestServiceResponseMarshaller<ItemResponse>
    {
        protected override async Task MarshalAsync(ItemResponse output, HttpResponseMessage input)
        {
            // A body without a "value" field leaves Value null instead of throwing.
            output.Value = (string)JObject.Parse(await input.Content.ReadAsStringAsync())["value"];
        }
    }

    public class LoopbackConfig : WebServiceClientConfig
    {
        private readonly Uri endpoint;

        /// <summary>
        /// Each config instance gets a distinct name.
        /// </summary>
        public LoopbackConfig(Uri endpoint) : base("items-" + Guid.NewGuid())
        {
            this.endpoint = endpoint;
        }

        public override Uri GetEndpoint() => endpoint;
    }

    public class ItemClient : WebServiceClient
    {
        private readonly IWebServiceRequestSigner signer;

        public ItemClient(IWebServiceClientConfig config, IWebServiceCredentials credentials, IWebServiceRequestSigner signer, IObjectCache cache)
            : base(new UnityExecutionContext(), config, credentials, cache)
        {
            this.signer = signer;
        }

        public Task<ItemResponse> GetItemAsync(ItemRequest request) =>
            InvokeAsync(request, new ItemRequestMarshaller(), new ItemResponseMarshaller(), signer);
    }

    public class KeyCredentials : IWebServiceCredentials
    {
        /// <summary>
        /// The loopback token endpoint checks that the form carries client_id=key.
        /// </summary>
        public FixedCredentials GetFixedCredentials() => new FixedCredentials("key", "secret", null);
    }

    [Collection("Console")]
    public class WebServiceClientTests
    {
        private static void Reply(HttpListenerContext context, int status, string json)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            var body = Encoding.UTF8.GetBytes(json);
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        [Fact]
        public async Task RequestIsSignedWithAReusedTokenSentAndUnmarshalled()
        {
            var tokenRequests = 0;
            var seen = new List<string>();
            using var server = new LoopbackServer(context =>
            {
                var path = context.Request.Url.AbsolutePath;
                // Token requests are answered here and never reach the item branch or the "seen"
                // list.
                if (path == "/" + OAuthManager.TokenPath)
                {
                    // Counted so the test can prove one token served both item calls.
                    Interlocked.Increment(ref tokenRequests);
                    var form = new StreamReader(context.Request.InputStream).ReadToEnd();
                    Assert.Contains("client_id=key", form);
                    Reply(context, 200, "{\"access_token\":\"tok1\",\"expires_in\":\"3600\",\"token_type\":\"Bearer\"}");
                    return;
                }
                // The handler and the test thread both touch "seen", so access is locked.
                lock (seen) seen.Add(context.Request.Headers["x-ads-request-id"]);
                // Any request without the issued token is rejected, so a success proves the signer
                // attached it.
                if (context.Request.Headers["Authorization"] != "Bearer tok1")
                {
                    Reply(context, 401, "{}");
                    return;
                }
                Reply(context, 200, "{\"value\":\"" + path.Substring("/items/".Length) + "!\"}");
            });
            var config = new LoopbackConfig(server.Uri) { RecordDiagnostics = true };
            using var signer = new OAuth2RequestSigner(server.Uri.ToString());
            using var client = new ItemClient(config, new KeyCredentials(), signer, null);
            var events = new List<string>();
            client.BeforeRequest += (s, e) => events.Add("before " + ((ItemRequest)e.Request).Name);
            client.AfterResponse += (s, e) => events.Add("after " + ((ItemResponse)e.Response).Value);

            var first = await client.GetItemAsync(new ItemRequest { Name = "a" });
            var second = await client.GetItemAsync(new ItemRequest { Name = "b" });

            Assert.Equal("a!", first.Value);
            Assert.Equal("b!", second.Value);
            Assert.Null(first.Error);
            // Two calls with one token request means the token was cached and reused.
            Assert.Equal(1, tokenRequests);
            Assert.Equal(new[] { "before a", "after a!", "before b", "after b!" }, events);
            // Every item request must carry a non-empty request id header.
            Assert.All(seen, id => Assert.False(string.IsNullOrEmpty(id)));
        }

        [Fact]
        public async Task ErrorBodyBecomesTheErrorResponse()
        {
            using var server = new LoopbackServer(context =>
            {
                if (context.Request.Url.AbsolutePath.EndsWith("missing"))
                    Reply(context, 404, "{\"requestId\":\"r1\",\"resource\":\"/items/missing\",\"message\":\"not found\",\"code\":\"E404\"}");
                else
                    Reply(context, 400, "{\"message\":\"no resource field\"}");
            });
            // No signer and empty credentials, so requests go out unsigned.
            using var client = new ItemClient(new LoopbackConfig(server.Uri), new NullCredentials(), null, null);

            var missing = await client.GetItemAsync(new ItemRequest { Name = "missing" });
            var bad = await client.GetItemAsync(new ItemRequest { Name = "bad" });

            // A 404 body with requestId, resource, message and code is mapped onto Error.
            Assert.Equal("E404", missing.Error.Code);
            Assert.Equal("r1", missing.Error.RequestId);
            Assert.Equal("not found", missing.Error.Message);
            Assert.Null(missing.Value);
            // A 400 body without a "resource" field does not produce an Error.
            Assert.Null(bad.Error);
        }

        [Fact]
        public async Task CachedResponseIsServedWithoutASecondCall()
        {
            var calls = 0;
            using var server = new LoopbackServer(context =>
            {
                Interlocked.Increment(ref calls);
                // Each hit returns "v" plus the call count, so a second network call would yield
                // "v2".
                Reply(context, 200, "{\"value\":\"v" + calls + "\"}");
            });
            using var client = new ItemClient(new LoopbackConfig(server.Uri), new NullCredentials(), null, new DeepInMemoryCache());
            // A fresh name gives each cached request its own key.
            ItemRequest Cached() => new ItemRequest { Name = Guid.NewGuid().ToString(), CacheResponse = true, UseCachedResponse = true, CachePerUser = false };

            var request = Cached();
            var first = await client.GetItemAsync(request);
            // A new request object with the same name must still hit the cache, so the lookup
            // depends on its fields and not on the instance.
            var again = await client.GetItemAsync(new ItemRequest { Name = request.Name, CacheResponse = true, UseCachedResponse = true, CachePerUser = false });

            Assert.Equal("v1", first.Value);
            Assert.Equal("v1", again.Value);
            Assert.Equal(1, calls);
            // A per-user key needs a user.
            await Assert.ThrowsAsync<InvalidOperationException>(() => client.GetItemAsync(new ItemRequest { Name = "x", UseCachedResponse = true }));
        }
    }
}
