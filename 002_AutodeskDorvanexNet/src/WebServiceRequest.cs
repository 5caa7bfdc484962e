/*
 * Base for requests, holding caching flags and new metadata. By default a request neither reads
 * nor writes the cache, caches per user when caching is turned on, and sets entries to expire
 * after 2.5 minutes.
 */
using System;

namespace Autodesk.Dorvanex.Net
{
    [Serializable]
    public abstract class WebServiceRequest
    {
        protected WebServiceRequest() : this(false, false, TimeSpan.FromMinutes(2.5), true)
        {
            // empty
        }

        protected WebServiceRequest(bool cacheResponse, bool useCachedResponse, TimeSpan responseExpiration, bool cachePerUser)
        {
            CacheResponse = cacheResponse;
            CachedResponseExpiration = responseExpiration;
            Metadata = new WebServiceMessageMetadata();
            UseCachedResponse = useCachedResponse;
            CachePerUser = cachePerUser;
        }

        public bool CacheResponse { get; set; }
        public TimeSpan CachedResponseExpiration { get; set; }
        /// <summary>
        /// Each request gets its own metadata object, and InvokeAsync stores the per-call context
        /// on it.
        /// </summary>
        public WebServiceMessageMetadata Metadata { get; private set; }
        public bool UseCachedResponse { get; set; }
        public bool CachePerUser { get; set; }
    }
}
