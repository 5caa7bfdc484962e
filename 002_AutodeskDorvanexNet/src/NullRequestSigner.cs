using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// Leaves the request unsigned.
    /// </summary>
    public class NullRequestSigner : IWebServiceRequestSigner
    {
        /// <summary>
        /// This returns an already completed task and leaves the metadata as it was.
        /// </summary>
        public Task SignAsync(IRequestMetadata data, IWebServiceClientConfig config, FixedCredentials credentials) => Task.FromResult(0);
    }
}
