/*
 * Holds the fields of a token error body, each mapped to a JSON property name by Newtonsoft
 * attributes.
 */
using Newtonsoft.Json;

namespace Autodesk.Dorvanex.Net.Http
{
    public class TokenErrorResponse
    {
        [JsonProperty(PropertyName = "developerMessage")]
        public string DeveloperMessage
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "userMessage")]
        public string UserMessage
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "errorCode")]
        public string ErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// This JSON property name contains a space, unlike the other three names.
        /// </summary>
        [JsonProperty(PropertyName = "more info")]
        public string MoreInfo
        {
            get;
            set;
        }
    }
}
