/*
 * A WebClient whose requests get a 30-minute timeout. Its factory also sets process-wide
 * connection, DNS and TLS settings, and uses the system proxy with the current user's credentials.
 */
using System;
using System.Net;

namespace ZenveVia.Common.Tools
{
    public class WebClientUtils : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request != null)
                try
                {
                    // 30 * 60 * 1000 = 1,800,000 ms. If the request type rejects the setter, the
                    // request keeps its own timeout.
                    request.Timeout = 30 * 60 * 1000;
                }
                catch
                {
                }

            return request;
        }

        public static WebClient Create()
        {
            ServicePointManager.DefaultConnectionLimit = 100;
            // Cached DNS entries are refreshed after 240,000 ms, which is four minutes.
            ServicePointManager.DnsRefreshTimeout = 4 * 60 * 1000;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            var client = new WebClientUtils();
            var defaultWebProxy = WebRequest.DefaultWebProxy;
            if (defaultWebProxy != null)
            {
                defaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
                client.Proxy = defaultWebProxy;
            }

            return client;
        }
    }
}
