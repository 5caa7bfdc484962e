using System.Net;
using System.Net.Http;

namespace ZenveVia.Common.Tools
{
    public static class HttpClientHelper
    {
        /// <summary>
        /// A client that accepts compressed responses.
        /// </summary>
        public static HttpClient CreateHttpClient() =>
            new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate });
    }
}
