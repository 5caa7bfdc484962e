using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// Adds what authenticates a request to its metadata.
    /// </summary>
    public interface IWebServiceRequestSigner
    {
        Task SignAsync(IRequestMetadata data, IWebServiceClientConfig config, FixedCredentials credentials);
    }
}
