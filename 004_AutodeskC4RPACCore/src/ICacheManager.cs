using System;
using System.IO;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Define the api for client cache manager.
    /// </summary>
    public interface ICacheManager : IDisposable
    {
        /// <summary>
        /// Get the root cache path.
        /// </summary>
        string RootCachePath { get; }

        /// <summary>
        /// Get the cache disk capacity in megabytes.
        /// </summary>
        int DiskCacheLimitMB { get; }

        /// <summary>
        /// Get the trim percent
        /// </summary>
        int TrimPercentage { get; }

        /// <summary>
        /// Get the trim frequency in seconds
        /// </summary>
        int TrimFrequencySec { get; }

        /// <summary>
        /// Get the cache item expiration time after hit in minutes
        /// </summary>
        int ExpireTimeAfterHitMin { get; }

        /// <summary>
        /// Get the queue depth of cache mananger
        /// </summary>
        int QueueDepth { get; }

        /// <summary>
        /// Get the cache item time to live in hour
        /// </summary>
        int CacheItemTTLHours { get; }

        /// <summary>
        /// Get the revison fetch limit
        /// </summary>
        int RevisionFetchLimit { get; }

        /// <summary>
        /// Get the pac polling frequency in seconds
        /// </summary>
        int PollFrequencySec { get; }

        /// <summary>
        /// Get the random number (in seconds) added on top of polling frequency to arrive at the true intended polling frequency
        /// </summary>
        int MaxPollFrequencySecRandomBuffer { get; }

        /// <summary>
        /// True if PAC.exe server is supposed to provide a tray icon, false otherwise
        /// </summary>
        bool ShowSystemTray { get; }

        /// <summary>
        /// Initialize the cache system.
        /// </summary>
        /// <param name="rootCachePath">The root path for cache space.</param>
        void Init(string rootCachePath);

        /// <summary>
        /// Try move existing file to cache.
        /// Validate the cache path key first, if it already exists in cache, return true;
        /// Compress, encrypt existing file and push into cache.
        /// Delete the existing file.
        /// </summary>
        /// <param name="cachePathKey">The cached path key. The key must be unique.</param>
        /// <param name="existingFile">The path of existing file to be compressed, encrypted and cached.</param>
        /// <returns>False, only if fail to cache the file. Otherwise, true.</returns>
        bool MoveExisting(string cachePathKey, string existingFile);

        /// <summary>
        /// Get stream of cached file from cache storage. The cached stream is decrypted and decompressed.
        /// </summary>
        /// <param name="cachePathKey">The cached path key for the file to be found in cache.</param>
        /// <returns>The stream of the cached file, or nul if not found</returns>
        Stream Get(string cachePathKey);

        /// <summary>
        /// Remove the cached item from cache.
        /// </summary>
        /// <param name="cachePathKey">The cache path key identifying the item in cache to be removed. </param>
        string Remove(string cachePathKey);

        /// <summary>
        /// Check if the cached item is in cache.
        /// </summary>
        /// <param name="cachePathKey">The cache path key.</param>
        /// <returns>True if cache path key exists in the cache. Otherwise, false.</returns>
        bool Contains(string cachePathKey);

        /// <summary>
        /// Trim method for resource
        /// </summary>
        /// <param name="percent">Percentate of the total data size to trim out, 0 <= percent <= 100 </param>
        /// <param name="capacity">Disk capacity limit. This over rides the default disk capacity limit provided by the cache manager. </param>
        /// <returns>True of successfully trimmed out the resource</returns>
        bool Trim(int percent, long capacity);

        /// <summary>
        /// Create the cache path key for a file given model, episode, and resource etc.
        /// </summary>
        /// <param name="model">Guid of the model</param>
        /// <param name="episode">Episode guid of the cached item file</param>
        /// <param name="resource">Resource or page name such as 'GeneralInfo.dat' or 'Page_1.pdf'</param>
        /// <returns>The cache path key combining input strings.</returns>
        string CreateCachePathKey(string model, string episode, string resource);

        /// <summary>
        /// Raised with a string identifying the model whose cached items are removed.
        /// </summary>
        event Action<string> OnRemoveModelEventHandler;
    }
}
