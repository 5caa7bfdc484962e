using Newtonsoft.Json;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// A response containing OAuth access token information
    /// </summary>
    public class TokenResponse
    {
        /// <summary>
        /// Gets or sets token type
        /// </summary>
        [JsonProperty(PropertyName = "token_type")]
        public string TokenType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets token expiration time
        /// </summary>
        [JsonProperty(PropertyName = "expires_in")]
        public string ExpirationTime
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the access token itself
        /// </summary>
        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken
        {
            get;
            set;
        }
        /// <summary>
        /// Not mapped from JSON. It is left for the caller to fill in from the HTTP response.
        /// </summary>
        public System.Net.HttpStatusCode StatusCode
        {
            get;
            set;
        }
        public TokenErrorResponse ErrorResponse
        {
            get;
            set;
        }
    }
}
