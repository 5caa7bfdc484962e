using System;
using System.Net;
using System.Net.Cache;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using Polly.Timeout;

namespace Autodesk.Revit.Config.Client
{
    /// <summary>
    /// A concrete class for reading revit config json file from cloud service.
    /// </summary>
    public class RvtConfigSettingsServiceAccessor : IRvtConfigSettingsAccessor
    {
        #region Private Data Member
        private readonly ILogger mLog;

        // The service config location uri.
        private readonly Uri mUri;

        // A wrapper clas of HttpClient and HttpResponseMessage
        private readonly IHttpClientWrapper mHttpClientWrapper;
        #endregion

        #region Disposable pattern
        // To detect redundant calls
        private bool disposedValue = false;
        #endregion

        /// <summary>
        /// public ctor
        /// </summary>
        /// <param name="logger">Logger</param>
        /// <param name="uri">Uri of revit rcm json</param>
        /// <param name="httpClientWrapper">A http wrapper interface for HttpClient and HttpResponseMessage</param>
        internal RvtConfigSettingsServiceAccessor(ILogger logger, Uri uri, IHttpClientWrapper httpClientWrapper)
        {
            mLog = logger;
            mUri = uri ?? throw new ArgumentNullException("uri");
            mHttpClientWrapper = httpClientWrapper ?? throw new ArgumentNullException("httpClientWrapper");
        }

        /// <summary>
        /// Gets Logger
        /// </summary>
        /// <returns>ILogger</returns>
        public ILogger GetLogger()
        {
            return mLog;
        }

        /// <summary>
        /// Gets revit config json file content from service 
        /// </summary>
        /// <returns>The revit config json file content.</returns>
        public string GetConfigSettingsData()
        {
            try
            {
                mLog?.LogMessage($"Start downloading Revit config from service {mUri}.");

                // The async download runs on the thread pool and is waited on synchronously, so a
                // captured synchronization context cannot deadlock it. Its failures arrive as
                // AggregateException, which GetExceptionMessage unwraps to the root cause.
                var rvtConfig = Task.Run(async () =>
                    {
                        return await GetServiceSettingsAsync().ConfigureAwait(continueOnCapturedContext: false);
                    }).Result;

                mLog?.LogMessage("Finish downloading Revit config from service.");

                return rvtConfig;
            }
            catch (Exception e)
            {
                string msg = Utils.GetExceptionMessage(e);
                mLog?.LogMessage($"Fail to download revit config from service: Exception {msg}");
                // Every failure, including exhausted retries and a checksum mismatch, turns into
                // null, which the wrapper treats as "no configuration".
                return null;
            }
        }

        /// <summary>
        /// Parse Json output to RevitConfiguration.
        /// </summary>
        /// <param name="jsonData">The configuration in json format.</param>
        /// <returns>Revit configuration.</returns>
        public RevitConfiguration ParseData(string jsonData)
        {
            return Utils.ParseJsonDataAsConfigSettings(jsonData);
        }

        /// <summary>
        /// Gets HttpClientWrapper
        /// </summary>
        /// <returns>HttpClientWrapper</returns>
        internal static IHttpClientWrapper CreateHttpClientWrapper()
        {
            return new HttpClientWrapper(
                new HttpClient(
                    new HttpClientHandler
                    {
                        AutomaticDecompression = DecompressionMethods.None
                    }));
        }

        /// <summary> 
        /// Gets Service Settings Async.
        /// </summary>
        /// <returns>Json  string.</returns>
        private async Task<string> GetServiceSettingsAsync()
        {
            // Wrap strategies and combine them:
            // each call is limited by a timeout and retried on failure.
            var resilienceStrategy = Policy.WrapAsync(GetRetryPolicy(), GetCallTimeoutPolicy());

            // The timeout policy's token cancels the request, so a call that hangs is cut off.
            var checkSumResult = await resilienceStrategy.ExecuteAsync(async cancellationToken =>
            {
                // The response is stored on the shared wrapper. Each retry overwrites it, so after
                // the policy ends HttpResult is the last attempt's response.
                mHttpClientWrapper.HttpResult = await mHttpClientWrapper.GetAsync(mUri, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                return new HttpResponseWrapper(mHttpClientWrapper);
            }, CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false);

            // Below method will throw if not success
            mHttpClientWrapper.HttpResult.EnsureSuccessStatusCode();

            // The checksum is verified again outside the policy, because exhausted retries can
            // return a response whose checksum never matched.
            if (!CheckSum(checkSumResult))
            {
                throw new HttpRequestException("Fail to pass checksum");
            }

            return await mHttpClientWrapper.HttpResult.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Gets Call Timeout Policy..
        /// </summary>
        /// <returns>IAsyncPolicy.</returns>
        private static IAsyncPolicy<HttpResponseWrapper> GetCallTimeoutPolicy()
        {
            // Set Timeout for execution
            return Policy.TimeoutAsync<HttpResponseWrapper>(seconds: 10, timeoutStrategy: TimeoutStrategy.Optimistic, onTimeoutAsync: (context, timespan, task) =>
            {
                return task?.ContinueWith((t) =>
                {
                });
            });
        }

        /// <summary>
        /// Do we need retry? Or we should throw exception?.
        /// </summary>
        /// <param name="statuscode">The statuscode.</param>
        /// <returns>true/false.</returns>
        private static bool NeedRetry(System.Net.HttpStatusCode statuscode)
        {
            int code = (int)statuscode;

            // Server errors are retried, and so is 429 (too many requests), which the exponential
            // backoff suits; other client errors are permanent.
            return code >= 500 || code == 429;
        }

        /// <summary>
        /// Gets Retry Policy with jitter
        /// </summary>
        /// <returns>Policy of polly.</returns>
        private IAsyncPolicy<HttpResponseWrapper> GetRetryPolicy()
        {
            // Jitter adds 0 to 999 ms to each wait so that many clients do not retry at the same
            // moment.
            var jitterer = new Random();
            // This is shared by the handlers of this policy instance only, so the retry log
            // reports the checksum result of the last response checked.
            var validateChecksum = false;

            return Policy.Handle<HttpRequestException>(httpEx =>
            {
                if (httpEx?.InnerException != null)
                {
                    // Exceptions that do not wrap a WebException with an HTTP response, such as
                    // DNS or connection failures, are always retried.
                    if (!(httpEx.InnerException is WebException webEx) || !(webEx.Response is HttpWebResponse webResponse))
                    {
                        return true;
                    }

                    if (!NeedRetry(webResponse.StatusCode))
                    {
                        // Throwing inside the predicate escapes the policy, so a non-retryable
                        // status stops retrying at once.
                        throw httpEx.InnerException;
                    }
                }

                return true;
            }).OrResult<HttpResponseWrapper>(r =>
            {
                var toRetry = NeedRetry(r.GetHttpResponse().StatusCode);
                // A successful response is accepted only if its checksum matches; otherwise it is
                // retried like a failure.
                if (!toRetry && r.GetHttpResponse().IsSuccessStatusCode)
                {
                    validateChecksum = CheckSum(r);
                    toRetry = !validateChecksum;
                }

                return toRetry;
            }).WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)) + TimeSpan.FromMilliseconds(jitterer.Next(0, 1000)), onRetry: (outcome, ts, context) =>
            {
                String webExceptionStatusCode = (outcome.Result != null) ? outcome.Result.GetHttpResponse().StatusCode.ToString() : String.Empty;

                // Need to know that OK state code includes check sum validation as well.
                var checkSumStatus = (outcome.Result != null) && (webExceptionStatusCode == HttpStatusCode.OK.ToString()) && validateChecksum ? "Succeed" : "Failed" + (outcome.Exception != null ? " for exception" : "");

                mLog?.LogMessage($"Get Service Settings Retry: Correlation {context.CorrelationId}" +
                    $", HttpStatusCode {webExceptionStatusCode}, CheckSum {checkSumStatus}, Exception {Utils.GetExceptionMessage(outcome.Exception)}, Timespan {ts}");
            });
        }

        private static bool CheckSum(HttpResponseWrapper rsp)
        {
            // This throws if the response has no checksum header, and inside the retry predicate
            // that exception escapes the policy.
            var checkSumHeader = rsp.GetCheckSumHeader();

            // The body is read into memory to hash it and read again as a string afterwards, so
            // the content must stay readable more than once.
            var sha512FromContent = ComputeHash(Task.Run(async () =>
            {
                return await rsp.GetHttpResponse().Content.ReadAsByteArrayAsync().ConfigureAwait(continueOnCapturedContext: false); // get byte array from content stream
            }).Result);

            // The comparison is ordinal, so the header must be lowercase hex with no separators to
            // match.
            return string.CompareOrdinal(checkSumHeader, sha512FromContent) == 0;
        }

        private static string ComputeHash(byte[] stream)
        {
            using (SHA512 shaM = SHA512.Create())
            {
                // SHA-512 yields 64 bytes. BitConverter prints them as "AB-CD-..."; removing the
                // dashes and lowercasing gives 128 lowercase hex characters.
                return BitConverter.ToString(shaM.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }

        #region Disposable Pattern

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue && disposing)
            {
                disposedValue = true;
                // The client wrapper is owned by this accessor and is disposed with it, which also
                // disposes the last response.
                mHttpClientWrapper?.Dispose();
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Disposable Pattern
    }
}
