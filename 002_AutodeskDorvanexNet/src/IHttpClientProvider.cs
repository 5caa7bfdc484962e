using System.Net.Http;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// Hands out the HttpClient, with its handler chain, that a web-service client sends through.
    /// </summary>
    public interface IHttpClientProvider
    {
        HttpClient GetHttpClient();
    }
}
