// Stand-in for the desktop sign-in service (Autodesk.C4R.AdWebServicesInterop), which is not
// rebuilt: the signed-in user's token and id come from the environment variables PAC_SIGNIN_TOKEN
// and PAC_SIGNIN_USER_ID, read on every call. Without them nobody is signed in.
using System;
using System.Collections.Generic;

namespace Autodesk.C4R.AdWebServicesInterop
{
    public class ManagedAdWebServices : IDisposable
    {
        public const string TokenVariable = "PAC_SIGNIN_TOKEN";
        public const string UserIdVariable = "PAC_SIGNIN_USER_ID";

        /// <summary>
        /// Empty strings when nobody is signed in.
        /// </summary>
        public void GetLoginInfo(out string accessToken, out string userId)
        {
            accessToken = Environment.GetEnvironmentVariable(TokenVariable) ?? string.Empty;
            userId = Environment.GetEnvironmentVariable(UserIdVariable) ?? string.Empty;
        }

        /// <summary>
        /// The Authorization header value that signs a request to the URL for the signed-in user:
        /// a bearer token; null when nobody is signed in.
        /// </summary>
        public string GetSignedURL(string url, int requestType, List<KeyValuePair<string, string>> requestParams)
        {
            GetLoginInfo(out var token, out _);
            return string.IsNullOrEmpty(token) ? null : "Bearer " + token;
        }

        public void Dispose()
        {
        }
    }
}
