using CSharpFunctionalExtensions;
using System;
using System.Threading.Tasks;

namespace ZenveVia.Common.Tools
{
    /// <summary>
    /// Service to call Brinefen HTTP requests.
    /// </summary>
    public interface IBrinefenHttpClient
    {
        /// <summary>
        /// Gets the string content from the specified URL.
        /// </summary>
        /// <param name="uri">The URI.</param>
        Task<Result<string, Exception>> GetString(Uri uri);


        /// <summary>
        /// Gets the string content from the specified URL.
        /// </summary>
        /// <param name="uri">The URI.</param>
        Task<Result<string, Exception>> GetString(string uri);

        /// <summary>
        /// Gets the file as a byte array from the specified url.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="md5Hash">The desired md5 hash of the file</param>
        Task<Result<byte[], Exception>> GetFile(Uri uri, string md5Hash);
    }
}
