using Autodesk.Dorvanex.Net;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources.PubnubEventSource
{
    /// <summary>
    /// Signs the req using sso
    /// </summary>
    internal class SSOSigner : IWebServiceRequestSigner
    {
        /// <summary>
        /// When the login is not valid, the request goes out without being signed and the task
        /// still completes normally.
        /// </summary>
        public Task SignAsync(IRequestMetadata data, IWebServiceClientConfig config, FixedCredentials credentials)
        {
            // no signing if token no valid
            if (PacAuth.Instance.IsValidLogin())
            {
                // The numeric codes must match what GetSignedURL expects. Any method other than
                // GET, POST, HEAD, PUT or DELETE throws.
                int httpMethod = MapHttpMethodToInt(data.Method);
                List<KeyValuePair<string, string>> parameters = GetParameters(data);

                // cant pass the full string because ads services doesnt know about query parameters
                string requestURL = data.RequestUri.GetLeftPart(UriPartial.Path);

                // sign request
                AuthenticationHeaderValue signedHeader = AuthenticationHeaderValue.Parse(PacAuth.Instance.GetSignedURL(requestURL, httpMethod, parameters));
                // The signed value is parsed and then turned back into a string, so a malformed
                // value throws here before any header is set.
                data.Headers[HttpRequestHeader.Authorization.ToString()] = signedHeader.ToString();

                // need to set this header because ssoauth requires it (but doesnt do validation)
                string userId = PacAuth.Instance.OxygenUserId;
                data.Headers["x-ads-ctx-user"] = userId;

            }

            return Task.FromResult(0);
        }

        private int MapHttpMethodToInt(HttpMethod method)
        {
            if (method == HttpMethod.Get)
            {
                return 0;
            }
            else if (method == HttpMethod.Post)
            {
                return 1;
            }
            else if (method == HttpMethod.Head)
            {
                return 2;
            }
            else if (method == HttpMethod.Put)
            {
                return 3;
            }
            else if (method == HttpMethod.Delete)
            {
                return 4;
            }

            throw new InvalidOperationException("Invalid HttpMethod passed to SSOSigner: " + method.ToString());
        }

        /// <summary>
        /// Only the first value of each parameter is passed on, so extra values of a repeated key
        /// are not signed.
        /// </summary>
        private List<KeyValuePair<string, string>> GetParameters(IRequestMetadata data)
        {
            // validation is not happening anymore, for some weird reason the server looks at all parameters
            return data.Parameters.Select(kv => new KeyValuePair<string, string>(kv.Key, kv.Value.First())).ToList();
        }
    }
}
