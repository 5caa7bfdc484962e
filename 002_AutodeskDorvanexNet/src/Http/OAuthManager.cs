using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// Gets a two-legged OAuth2 access token from the token endpoint of a host, with the client
    /// credentials grant. A host without a scheme is reached over https.
    /// </summary>
    public class OAuthManager
    {
        public const string TokenPath = "oauth2/token";

        private static readonly HttpClient Client = new HttpClient();
        private readonly string _host;
        private readonly string _accessKey;
        private readonly string _secretKey;

        public OAuthManager(string host, string accessKey, string secretKey)
        {
            Guard.IsNullOrWhiteSpace(host, nameof(host));
            _host = host;
            _accessKey = accessKey;
            _secretKey = secretKey;
        }

        /// <summary>
        /// The token, or on a refused request the status code and error body with no token.
        /// </summary>
        public async Task<TokenResponse> GetOAuth2AccessToken()
        {
            var baseUri = new Uri(_host.Contains("://") ? _host : "https://" + _host);
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "client_id", _accessKey },
                { "client_secret", _secretKey },
                { "grant_type", "client_credentials" }
            });
            using (var response = await Client.PostAsync(new Uri(baseUri, TokenPath), form).ConfigureAwait(false))
            {
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var token = response.IsSuccessStatusCode
                    ? JsonConvert.DeserializeObject<TokenResponse>(content)
                    : new TokenResponse { ErrorResponse = JsonConvert.DeserializeObject<TokenErrorResponse>(content) };
                token.StatusCode = response.StatusCode;
                return token;
            }
        }
    }
}
