/*
 * Flurl client factory that ignores the handler Flurl passes in and returns a client from
 * HttpClientHelper whose own timeout is turned off.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using Flurl.Http.Configuration;

namespace ZenveVia.Common.Tools
{
    public class BrinefenHttpClientFactory : DefaultHttpClientFactory
    {
        public override HttpClient CreateHttpClient(HttpMessageHandler handler)
        {
            // This is a process-wide setting, and every client creation sets it again to allow TLS
            // 1.0, 1.1 and 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                                   SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            var client = HttpClientHelper.CreateHttpClient();
            client.Timeout = Timeout.InfiniteTimeSpan;
            return client;
        }
    }
}
