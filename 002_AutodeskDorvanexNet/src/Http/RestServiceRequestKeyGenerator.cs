/*
 * Builds string keys from HTTP requests. GenerateKey yields the method and URI, plus the Accept
 * header when one is present. The per-user variants put an identity in front of that key. The
 * identity comes first from the current claims principal's name identifier, then from the
 * x-ads-ctx-user header, then from the x-ads-ctx-identity header, and it throws when none is
 * found. The IRequestMetadata and HttpRequestMessage overloads both reduce to the same private
 * helpers, so the two request forms give identical keys for the same request.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Net.Http.Headers;

namespace Autodesk.Dorvanex.Net.Http
{
    public class RestServiceRequestKeyGenerator
    {
        public string GeneratePerUserKey(HttpRequestMessage request)
        {
            return GeneratePerUserKey(request, null);
        }

        public string GeneratePerUserKey(IRequestMetadata requestData)
        {
            return GeneratePerUserKey(requestData, null);
        }

        public string GeneratePerUserKey(IRequestMetadata requestData, IExecutionContext context)
        {
            Guard.IsNull(requestData, "requestData");
            string user;
            StringBuilder builder = new StringBuilder();

            // Append user identity.
            if (!requestData.Headers.TryGetValue("x-ads-ctx-user", out user))
            {
                // Reached only when the user header is absent; user can still be null here,
                // leaving AppendPerUserPortion to use the claims principal or throw.
                requestData.Headers.TryGetValue("x-ads-ctx-identity", out user);
            }
            AppendPerUserPortion(builder, user, requestData.Method, requestData.RequestUri);

            // Append HTTP request information.
            AppendHttpInformation(requestData, builder);

            return builder.ToString();
        }

        public string GeneratePerUserKey(HttpRequestMessage request, IExecutionContext context)
        {
            Guard.IsNull(request, "request");
            StringBuilder builder = new StringBuilder();

            // Append user identity.
            string user;
            // Same header order as the metadata overload, so both request forms pick the same
            // identity.
            if (!request.Headers.TryGetValue("x-ads-ctx-user", out user))
            {
                request.Headers.TryGetValue("x-ads-ctx-identity", out user);
            }
            AppendPerUserPortion(builder, user, request.Method, request.RequestUri);

            // Append HTTP request information.
            AppendHttpInformation(request, builder);

            return builder.ToString();
        }
        public string GenerateKey(IRequestMetadata requestData)
        {
            Guard.IsNull(requestData, "requestData");
            StringBuilder builder = new StringBuilder();
            AppendHttpInformation(requestData, builder);
            return builder.ToString();
        }

        public string GenerateKey(HttpRequestMessage request)
        {
            Guard.IsNull(request, "request");
            StringBuilder builder = new StringBuilder();
            AppendHttpInformation(request, builder);
            return builder.ToString();
        }

        private void AppendHttpInformation(IRequestMetadata requestData, StringBuilder builder)
        {
            string acceptHeader;
            // A missing header leaves acceptHeader null, so the key has no Accept part.
            requestData.Headers.TryGetValue("Accept", out acceptHeader);
            AppendHttpInformation(builder, requestData.Method, requestData.RequestUri, acceptHeader);
        }

        private void AppendHttpInformation(HttpRequestMessage request, StringBuilder builder)
        {
            string acceptHeader = null;
            if (request.Headers.Accept != null)
            {
                // The collection's string form joins several Accept values into one string; an
                // empty collection gives an empty string, which the shared helper leaves out.
                acceptHeader = request.Headers.Accept.ToString();
            }
            AppendHttpInformation(builder, request.Method, request.RequestUri, acceptHeader);
        }

        private void AppendHttpInformation(StringBuilder builder, HttpMethod method, Uri uri, string acceptHeader)
        {
            // The method and Uri are always included.
            builder.AppendFormat("{0}-{1}", method, uri);

            // The Accept header is only included if there was one on the request.
            if (!string.IsNullOrWhiteSpace(acceptHeader))
            {
                builder.AppendFormat("-{0}", acceptHeader);
            }
        }

        private void AppendPerUserPortion(StringBuilder builder, string user, HttpMethod method, Uri requestUri)
        {
            // Try to use the user's identity token to separate the cache by user.
            Claim nameIdentifier = null;
            // The claims principal's name identifier takes priority over both headers when it is
            // present and not blank.
            var claimsPrincipal = ClaimsPrincipal.Current;
            if (claimsPrincipal != null)
            {
                nameIdentifier = claimsPrincipal.Claims.FirstOrDefault(c => c.Type == ClaimTypes.NameIdentifier);
            }

            if (!string.IsNullOrWhiteSpace(nameIdentifier?.Value))
            {
                builder.AppendFormat("{0}-", nameIdentifier.Value);
            }
            else if (!string.IsNullOrWhiteSpace(user))
            {
                builder.AppendFormat("{0}-", user);
            }
            else
            {
                // Throws rather than building a per-user key that has no user part.
                throw new InvalidOperationException(string.Format("No user id during cache key generation: {0} {1}", method, requestUri));
            }
        }
    }
}
