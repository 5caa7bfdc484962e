using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// The x-ads headers that carry log facets between services, and the facet each one fills.
    /// </summary>
    public static class HeaderNames
    {
        public const string ConsumerSource = "x-ads-consumer-src";
        public const string ContextIdentity = "x-ads-ctx-identity";
        public const string ContextSession = "x-ads-ctx-session";
        public const string ContextTenant = "x-ads-ctx-tenant";
        public const string ContextUser = "x-ads-ctx-user";
        public const string CorrelationId = "x-ads-correlation-id";

        private static readonly IDictionary<string, string> FacetHeaders = new Dictionary<string, string>
        {
            { ConsumerSource, BaseFacet.ConsumerSource },
            { ContextIdentity, BaseFacet.ContextIdentity },
            { ContextSession, BaseFacet.ContextSession },
            { ContextTenant, BaseFacet.ContextTenant },
            { ContextUser, BaseFacet.ContextUser },
            { CorrelationId, BaseFacet.CorrelationId }
        };

        /// <summary>
        /// Sets each facet whose header the request carries; values of a repeated header are joined
        /// with ",".
        /// </summary>
        public static void CopyFacetHeaders(HttpRequestHeaders headers, LogItem item)
        {
            foreach (var pair in FacetHeaders)
            {
                if (headers.TryGetValues(pair.Key, out var values))
                {
                    item.Properties[pair.Value] = string.Join(",", values);
                }
            }
        }
    }
}
