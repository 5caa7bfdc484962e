using System.Collections.Generic;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    /// Defines common constants and field names for <i>DORVANEX.Clients.Logging</i> used to provide caching observability
    /// information in logs.
    /// </summary>
    public static class CachingFacet
    {
        /// <summary>
        /// Defines possible caching operations.
        /// </summary>
        public enum CachingOperation
        {
            /// <summary>
            /// Cache Miss or Cache Hit.
            /// </summary>
            CacheRead,
            /// <summary>
            /// Client writes to local cache.
            /// </summary>
            CacheWrite,
            /// <summary>
            /// Client updates cache value.
            /// </summary>
            CacheUpdate,
            /// <summary>
            /// Client deleted a value from local cache.
            /// </summary>
            CacheDelete
        }

        /// <summary>
        /// Facet name.
        /// </summary>
        public const string FacetName = "caching";
        /// <summary>
        /// The array is kept private and exposed only as IEnumerable, so callers cannot write into
        /// it.
        /// </summary>
        private static readonly string[] _requiredFields;
        
        static CachingFacet()
        {
            // The constants are compile-time values, so Key and Hit are already set when this
            // runs. Operation is not among the required fields.
            _requiredFields = new[] { Key, Hit };
        }

        /// <summary>
        /// The cache key.
        /// </summary>
        public const string Key = "caching_key";
        /// <summary>
        /// The cache operation.
        /// </summary>
        public const string Operation = "caching_operation";
        /// <summary>
        /// True if the cache operation was a hit, false otherwise.
        /// </summary>
        public const string Hit = "caching_hit";

        /// <summary>
        /// Collection of caching field names required for logging. Every log provider
        /// must log these fields, even if null.
        /// </summary>
        public static IEnumerable<string> RequiredFields => _requiredFields;
    }
}
