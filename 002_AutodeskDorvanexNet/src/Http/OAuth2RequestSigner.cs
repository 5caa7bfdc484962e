using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// Web service request signer that uses 2-legged OAuth authentication
    /// </summary>
    public sealed class OAuth2RequestSigner : IWebServiceRequestSigner, IDisposable
    {
        private readonly SemaphoreSlim _refreshSem = new SemaphoreSlim(1);

        private string _accessToken;
        private readonly string _host;
        private DateTime? _tokenExpirationTime;
        private TaskCompletionSource<int> _refreshCompletionSource;

        public OAuth2RequestSigner()
        {
        }

        public OAuth2RequestSigner([NotNull] string host)
        {
            _host = host;
        }

        /// <summary>
        /// Checks whether OAuth access token is valid
        /// </summary>
        /// <returns>True if token is valid, otherwise False</returns>
        private bool IsTokenValid()
        {
            if (string.IsNullOrWhiteSpace(_accessToken))
            {
                return false;
            }

            if (_tokenExpirationTime.HasValue)
            {
                return _tokenExpirationTime.Value.Subtract(DateTime.UtcNow).TotalSeconds > 0;
            }
            return false;
        }

        /// <summary>
        /// Refreshes OAuth access token.
        /// </summary>
        /// <returns>A task.</returns>
        public Task RefreshAccessTokenAsync(FixedCredentials credentials)
        {
            return RefreshAccessTokenAsync(credentials, null);
        }

        /// <summary>
        /// Refreshes OAuth access token.
        /// </summary>
        /// <returns>A task.</returns>
        public async Task RefreshAccessTokenAsync(FixedCredentials credentials, string backupHost)
        {
            // Tries the semaphore without waiting: only the first caller runs the refresh, and the
            // others wait on the shared completion source instead of queuing for a second refresh.
            var acquired = await _refreshSem.WaitAsync(0).ConfigureAwait(false);

            if (acquired)
            {
                _refreshCompletionSource = new TaskCompletionSource<int>();
                try
                {
                    // The configured host wins. The backup host is used only when the signer was
                    // built without one.
                    var oaMgr = new OAuthManager(_host ?? backupHost, credentials.AccessKey, credentials.SecretKey);
                    var token = await oaMgr.GetOAuth2AccessToken().ConfigureAwait(false);
                    // Expiry is set 60 seconds early so a token is not sent just before it lapses.
                    // For example, expires_in of 3600 treats the token as valid for 3540 seconds.
                    _tokenExpirationTime = DateTime.UtcNow.AddSeconds(Convert.ToInt32(token.ExpirationTime) - 60);
                    _accessToken = token.AccessToken;
                }
                finally
                {
                    // The result is set in finally so that waiting callers are released even when
                    // token retrieval throws. The exception reaches only the caller that ran the
                    // refresh.
                    _refreshCompletionSource.SetResult(1);
                    _refreshCompletionSource = null;
                    _refreshSem.Release();
                }
            }

            // A caller that lost the race before the winner set the source waits until the winner
            // releases the semaphore.
            if (!acquired && _refreshCompletionSource == null)
            {
                await _refreshSem.WaitAsync().ConfigureAwait(false);
                _refreshSem.Release();
            }

            // A caller that lost the race waits on the refresh in progress. If the refresh has
            // already finished and cleared the source, it continues at once.
            await (_refreshCompletionSource?.Task ?? Task.FromResult(0)).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds OAuth authorization to metadata headers
        /// </summary>
        /// <param name="data"></param>
        /// <param name="config"></param>
        /// <param name="credentials"></param>
        /// <returns></returns>
        public async Task SignAsync(IRequestMetadata data, IWebServiceClientConfig config, FixedCredentials credentials)
        {
            // fetch/refresh token if necessary
            if (!IsTokenValid())
            {
                // Falls back to the request's own host for token retrieval when no host was
                // configured.
                await RefreshAccessTokenAsync(credentials, data.RequestUri.Host).ConfigureAwait(false);
            }

            // append OAuth
            data.Headers["Authorization"] = $"Bearer {_accessToken}";
        }
        public void Dispose()
        {
            _refreshSem.Dispose();
        }
    }
}
