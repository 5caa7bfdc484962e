using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// A store of model data and message results, addressed by key or by URI. Providers are chosen
    /// by name through <see cref="ProviderFactory"/>.
    /// </summary>
    public interface IDataStorage
    {
        string Name { get; }

        string[] SupportedSchemes { get; }

        bool TryGetConfigurationValue(string tag, out object value);

        string CreateKey(Guid projectId, Guid modelId, string key);

        string CreatePath(Guid projectId, Guid modelId);

        string CreateMessageKey(string keyPath);

        /// <summary>
        /// Model data is addressed by project, model and key; the IGetDataRequest overload
        /// addresses data by URI instead.
        /// </summary>
        Task GetFileAsync(IGetModelDataRequest request, string filePath, CancellationToken cancellationToken = default(CancellationToken));

        Task GetFileAsync(IGetDataRequest request, string filePath, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Every key of the request's KeyPathMapping belongs to the one project and model that the
        /// request names.
        /// </summary>
        Task GetMultipleFilesAysnc(IGetMultipleModelDataToFilesRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task<Stream> GetStreamAsync(IGetModelDataRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task<Stream> GetStreamAsync(IGetDataRequest request, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// A message result is JSON text, found by request id and key path, as
        /// IPutMessageResultRequest.Json stores it.
        /// </summary>
        Task<string> GetMessageResultAsync(IGetMessageResultRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task PutFileAsync(IPutModelDataRequest request, string filePath, CancellationToken cancellationToken = default(CancellationToken));

        Task PutFileAsync(IPutDataRequest request, string filePath, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Unlike the file overloads, the caller supplies the content as a stream, and ContentType
        /// travels with the request.
        /// </summary>
        Task PutStreamAsync(IPutModelDataRequest request, Stream stream, CancellationToken cancellationToken = default(CancellationToken));

        Task PutStreamAsync(IPutDataRequest request, Stream stream, CancellationToken cancellationToken = default(CancellationToken));

        Task PutMessageResultAsync(IPutMessageResultRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task DeleteStreamAsync(IDeleteModelDataRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task DeleteStreamAsync(IDeleteDataRequest request, CancellationToken cancellationToken = default(CancellationToken));
    }
}
