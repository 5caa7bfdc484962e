using System.Net.Http.Formatting;
using System.Threading;
using Microsoft.Practices.TransientFaultHandling;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Web.Http;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Extension methods that provide support for transient fault handling and retry support for calls to various HttpClient methods
    /// </summary>
    public static class HttpClientRetryExtensions
    {
        /// <summary>
        ///     Send DELETE request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> DeleteWithRetryAsync(this HttpClient client, Uri requestUri, CancellationToken cancellationToken = new CancellationToken())
        {
            // Overloads without a RetryOptions parameter use RetryOptions.Default, so they share
            // that one configuration.
            return await SendRequestAsync(RetryOptions.Default, cancellationToken, () => client.DeleteAsync(requestUri, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Send DELETE request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="retryOptions">RetryOptions instance to supply the specific retry and circuit breaker options for this request.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> DeleteWithRetryAsync(this HttpClient client, Uri requestUri, RetryOptions retryOptions, CancellationToken cancellationToken = new CancellationToken())
        {
            return await SendRequestAsync(retryOptions, cancellationToken, () => client.DeleteAsync(requestUri, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Send GET request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> GetWithRetryAsync(this HttpClient client, Uri requestUri, CancellationToken cancellationToken = new CancellationToken())
        {
            return await SendRequestAsync(RetryOptions.Default, cancellationToken, () => client.GetAsync(requestUri, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Send GET request to the specified Uri with an HTTP completion option as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="completionOption">An HTTP completion option value that indicates when the operation should be considered completed.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> GetWithRetryAsync(this HttpClient client, Uri requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken = new CancellationToken())
        {
            // The completion option applies to each attempt separately. The status check that
            // drives retrying needs only the headers, so ResponseHeadersRead still allows retries
            // on failure codes.
            return await SendRequestAsync(RetryOptions.Default, cancellationToken, () => client.GetAsync(requestUri, completionOption, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Send GET request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="retryOptions">RetryOptions instance to supply the specific retry and circuit breaker options for this request.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> GetWithRetryAsync(this HttpClient client, Uri requestUri, RetryOptions retryOptions, CancellationToken cancellationToken = new CancellationToken())
        {
            return await SendRequestAsync(retryOptions, cancellationToken, () => client.GetAsync(requestUri, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Send GET request to the specified Uri with an HTTP completion option as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="completionOption">An HTTP completion option value that indicates when the operation should be considered completed.</param>
        /// <param name="retryOptions">RetryOptions instance to supply the specific retry and circuit breaker options for this request.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> GetWithRetryAsync(this HttpClient client, Uri requestUri, HttpCompletionOption completionOption, RetryOptions retryOptions, CancellationToken cancellationToken = new CancellationToken())
        {
            return await SendRequestAsync(retryOptions, cancellationToken, () => client.GetAsync(requestUri, completionOption, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Sends a PATCH request as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="content">The HTTP request content sent to the server.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> PatchWithRetryAsync(this HttpClient client, Uri requestUri, HttpContent content, CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            // The HttpRequestMessage is created inside the lambda because a message can be sent
            // only once. A retry would fail if the message were created outside. The content
            // object passed in is attached to each new message.
            return await SendRequestAsync(RetryOptions.Default, cancellationToken, () => client.SendAsync(new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = content }, cancellationToken)).ConfigureAwait(false);
        }
        
        /// <summary>
        ///     Sends a PATCH request as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="content">The HTTP request content sent to the server.</param>
        /// <param name="retryOptions">RetryOptions instance to supply the specific retry and circuit breaker options for this request.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> PatchWithRetryAsync(this HttpClient client, Uri requestUri, HttpContent content, RetryOptions retryOptions, CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            return await SendRequestAsync(retryOptions, cancellationToken, () => client.SendAsync(new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = content }, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Sends a PATCH request as an asynchronous operation using the specified media type formatter to serialize the content
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="value">The value written to the new HttpContent instance using the formatter. The value can be <c>null</c>.</param>
        /// <param name="formatter">The formatter that serializes the content. The formatter can be <c>null</c>.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        public static async Task<HttpResponseMessage> PatchWithRetryAsync<T>(this HttpClient client, Uri requestUri, T value, MediaTypeFormatter formatter, CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            // A new ObjectContent is created per attempt, so the value is serialized again by the
            // formatter on every retry.
            return await SendRequestAsync(RetryOptions.Default, cancellationToken, () => client.SendAsync(new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = new ObjectContent<T>(value, formatter) }, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Sends a PATCH request as an asynchronous operation using the specified media type formatter to serialize the content
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="value">The value written to the new HttpContent instance using the formatter. The value can be <c>null</c>.</param>
        /// <param name="formatter">The formatter that serializes the content. The formatter can be <c>null</c>.</param>
        /// <param name="retryOptions">RetryOptions instance to supply the specific retry and circuit breaker options for this request.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        public static async Task<HttpResponseMessage> PatchWithRetryAsync<T>(this HttpClient client, Uri requestUri, T value, MediaTypeFormatter formatter, RetryOptions retryOptions, CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            return await SendRequestAsync(retryOptions, cancellationToken, () => client.SendAsync(new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = new ObjectContent<T>(value, formatter) }, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Sends a PATCH request as an asynchronous operation with a JSON-formatted request body using the default JSON serialization settings.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="value">The value written to the new HttpContent instance using the formatter. The value can be <c>null</c>.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        public static async Task<HttpResponseMessage> PatchAsJsonWithRetryAsync<T>(this HttpClient client, Uri requestUri, T value, CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            // The default JSON formatter is created per attempt, so each attempt uses a new
            // formatter with the shared serializer settings applied.
            return await SendRequestAsync(RetryOptions.Default, cancellationToken, () => client.SendAsync(new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = new ObjectContent<T>(value, CreateDefaultJsonFormatter()) }, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Sends a PATCH request as an asynchronous operation with a JSON-formatted request body using the default JSON serialization settings.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="value">The value written to the new HttpContent instance using the formatter. The value can be <c>null</c>.</param>
        /// <param name="retryOptions">RetryOptions instance to supply the specific retry and circuit breaker options for this request.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        public static async Task<HttpResponseMessage> PatchAsJsonWithRetryAsync<T>(this HttpClient client, Uri requestUri, T value, RetryOptions retryOptions, CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            return await SendRequestAsync(retryOptions, cancellationToken, () => client.SendAsync(new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = new ObjectContent<T>(value, CreateDefaultJsonFormatter()) }, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Sends a POST request as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="content">The HTTP request content sent to the server.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> PostWithRetryAsync(this HttpClient client, Uri requestUri, HttpContent content, CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            // The HttpContent passed in is the same object on every attempt, unlike the
            // value-based overloads, which rebuild content per attempt.
            return await SendRequestAsync(RetryOptions.Default, cancellationToken, () => client.PostAsync(requestUri, content, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Sends a POST request as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="content">The HTTP request content sent to the server.</param>
        /// <param name="retryOptions">RetryOptions instance to supply the specific retry and circuit breaker options for this request.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> PostWithRetryAsync(this HttpClient client, Uri requestUri, HttpContent content, RetryOptions retryOptions, CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            return await SendRequestAsync(retryOptions, cancellationToken, () => client.PostAsync(requestUri, content, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Sends a POST request as an asynchronous operation using the specified media type formatter to serialize the content
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="value">The value written to the new HttpContent instance using the formatter. The value can be <c>null</c>.</param>
        /// <param name="formatter">The formatter that serializes the content. The formatter can be <c>null</c>.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        public static async Task<HttpResponseMessage> PostWithRetryAsync<T>(this HttpClient client, Uri requestUri, T value, MediaTypeFormatter formatter, CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            // This overload of PostAsync comes from the System.Net.Http.Formatting extensions,
            // which take the address as a string. That is why requestUri is converted with
            // ToString. The extension builds new ObjectContent on each call, so the value is
            // serialized again per attempt.
            return await SendRequestAsync(RetryOptions.Default, cancellationToken, () => client.PostAsync(requestUri.ToString(), value, formatter, cancellationToken)).ConfigureAwait(false);
        }
        
        /// <summary>
        ///     Sends a POST request as an asynchronous operation using the specified media type formatter to serialize the content
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="value">The value written to the new HttpContent instance using the formatter. The value can be <c>null</c>.</param>
        /// <param name="formatter">The formatter that serializes the content. The formatter can be <c>null</c>.</param>
        /// <param name="retryOptions">RetryOptions instance to supply the specific retry and circuit breaker options for this request.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        public static async Task<HttpResponseMessage> PostWithRetryAsync<T>(this HttpClient client, Uri requestUri, T value, MediaTypeFormatter formatter, RetryOptions retryOptions, CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            return await SendRequestAsync(retryOptions, cancellationToken, () => client.PostAsync(requestUri.ToString(), value, formatter, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Sends a POST request as an asynchronous operation with a JSON-formatted request body using the default JSON serialization settings.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="value">The value written to the new HttpContent instance using the formatter. The value can be <c>null</c>.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        public static async Task<HttpResponseMessage> PostAsJsonWithRetryAsync<T>(this HttpClient client, Uri requestUri, T value, CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            // CreateDefaultJsonFormatter is called inside the lambda, so each attempt serializes
            // the value with a new formatter carrying the shared settings.
            return await SendRequestAsync(RetryOptions.Default, cancellationToken, () => client.PostAsync(requestUri.ToString(), value, CreateDefaultJsonFormatter(), cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Sends a POST request as an asynchronous operation with a JSON-formatted request body using the default JSON serialization settings.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="value">The value written to the new HttpContent instance using the formatter. The value can be <c>null</c>.</param>
        /// <param name="retryOptions">RetryOptions instance to supply the specific retry and circuit breaker options for this request.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        public static async Task<HttpResponseMessage> PostAsJsonWithRetryAsync<T>(this HttpClient client, Uri requestUri, T value, RetryOptions retryOptions, CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            return await SendRequestAsync(retryOptions, cancellationToken, () => client.PostAsync(requestUri.ToString(), value, CreateDefaultJsonFormatter(), cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Send a PUT request as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="content">The HTTP request content sent to the server.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> PutWithRetryAsync(this HttpClient client, Uri requestUri, HttpContent content, CancellationToken cancellationToken = new CancellationToken())
        {
            // The HttpContent passed in is the same object on every attempt, unlike the
            // value-based overloads, which rebuild content per attempt.
            return await SendRequestAsync(RetryOptions.Default, cancellationToken, () => client.PutAsync(requestUri, content, cancellationToken)).ConfigureAwait(false);
        }
        
        /// <summary>
        ///     Send a PUT request as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="content">The HTTP request content sent to the server.</param>
        /// <param name="retryOptions">RetryOptions instance to supply the specific retry and circuit breaker options for this request.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> PutWithRetryAsync(this HttpClient client, Uri requestUri, HttpContent content, RetryOptions retryOptions, CancellationToken cancellationToken = new CancellationToken())
        {
            return await SendRequestAsync(retryOptions, cancellationToken, () => client.PutAsync(requestUri, content, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Send a PUT request with a specified media type formatter to serialize the content
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="value">The value written to the new HttpContent instance using the formatter. The value can be <c>null</c>.</param>
        /// <param name="formatter">The formatter that serializes the content. The formatter can be <c>null</c>.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        public static async Task<HttpResponseMessage> PutWithRetryAsync<T>(this HttpClient client, Uri requestUri, T value, MediaTypeFormatter formatter, CancellationToken cancellationToken = new CancellationToken())
        {
            // The formatting extension for PutAsync takes a string address, hence ToString. The
            // content is rebuilt from value on every attempt.
            return await SendRequestAsync(RetryOptions.Default, cancellationToken, () => client.PutAsync(requestUri.ToString(), value, formatter, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Send a PUT request with a specified media type formatter to serialize the content
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="value">The value written to the new HttpContent instance using the formatter. The value can be <c>null</c>.</param>
        /// <param name="formatter">The formatter that serializes the content. The formatter can be <c>null</c>.</param>
        /// <param name="retryOptions">RetryOptions instance to supply the specific retry and circuit breaker options for this request.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        public static async Task<HttpResponseMessage> PutWithRetryAsync<T>(this HttpClient client, Uri requestUri, T value, MediaTypeFormatter formatter, RetryOptions retryOptions, CancellationToken cancellationToken = new CancellationToken())
        {
            return await SendRequestAsync(retryOptions, cancellationToken, () => client.PutAsync(requestUri.ToString(), value, formatter, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Send a PUT request with a JSON-formatted request body using the default JSON serialization settings.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="value">The value written to the new HttpContent instance using the formatter. The value can be <c>null</c>.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        public static async Task<HttpResponseMessage> PutAsJsonWithRetryAsync<T>(this HttpClient client, Uri requestUri, T value, CancellationToken cancellationToken = new CancellationToken())
        {
            // The JSON formatter is created per attempt, in the same way as the PATCH and POST
            // JSON variants.
            return await SendRequestAsync(RetryOptions.Default, cancellationToken, () => client.PutAsync(requestUri.ToString(), value, CreateDefaultJsonFormatter(), cancellationToken)).ConfigureAwait(false);
        }
        
        /// <summary>
        ///     Send a PUT request with a JSON-formatted request body using the default JSON serialization settings.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="value">The value written to the new HttpContent instance using the formatter. The value can be <c>null</c>.</param>
        /// <param name="retryOptions">RetryOptions instance to supply the specific retry and circuit breaker options for this request.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        public static async Task<HttpResponseMessage> PutAsJsonWithRetryAsync<T>(this HttpClient client, Uri requestUri, T value, RetryOptions retryOptions, CancellationToken cancellationToken = new CancellationToken())
        {
            return await SendRequestAsync(retryOptions, cancellationToken, () => client.PutAsync(requestUri.ToString(), value, CreateDefaultJsonFormatter(), cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Sends a request as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="buildRequest">Function that builds and returns the request.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static Task<HttpResponseMessage> SendWithRetryAsync(this HttpClient client, Func<HttpRequestMessage> buildRequest, CancellationToken cancellationToken = new CancellationToken())
        {
            // ResponseContentRead is HttpClient's own default. With it, each attempt completes
            // only after the whole response body has been buffered.
            return SendWithRetryAsync(client, buildRequest, HttpCompletionOption.ResponseContentRead, RetryOptions.Default, cancellationToken);
        }

        /// <summary>
        ///     Sends a request as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="buildRequest">Function that builds and returns the request.</param>
        /// <param name="completionOption">An HTTP completion option value that indicates when the operation should be considered completed.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static Task<HttpResponseMessage> SendWithRetryAsync(this HttpClient client, Func<HttpRequestMessage> buildRequest, HttpCompletionOption completionOption, CancellationToken cancellationToken = new CancellationToken())
        {
            // Passing ResponseHeadersRead here makes an attempt complete once the headers arrive.
            // The body of the response that is returned is then read later by the caller, outside
            // the retry policy.
            return SendWithRetryAsync(client, buildRequest, completionOption, RetryOptions.Default, cancellationToken);
        }

        /// <summary>
        ///     Sends a request as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="buildRequest">Function that builds and returns the request.</param>
        /// <param name="retryOptions">RetryOptions instance to supply the specific retry and circuit breaker options for this request.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static Task<HttpResponseMessage> SendWithRetryAsync(this HttpClient client, Func<HttpRequestMessage> buildRequest, RetryOptions retryOptions, CancellationToken cancellationToken = new CancellationToken())
        {
            return SendWithRetryAsync(client, buildRequest, HttpCompletionOption.ResponseContentRead, retryOptions, cancellationToken);
        }

        /// <summary>
        ///     Sends a request as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="buildRequest">Function that builds and returns the request.</param>
        /// <param name="completionOption">An HTTP completion option value that indicates when the operation should be considered completed.</param>
        /// <param name="retryOptions">RetryOptions instance to supply the specific retry and circuit breaker options for this request.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> SendWithRetryAsync(this HttpClient client, Func<HttpRequestMessage> buildRequest, HttpCompletionOption completionOption, RetryOptions retryOptions, CancellationToken cancellationToken = new CancellationToken())
        {
            // buildRequest is invoked inside the lambda, so every attempt gets a newly built
            // HttpRequestMessage. HttpClient refuses to send a message instance it has already
            // sent. The builder must therefore return a new message on every call, not a cached
            // one.
            return await SendRequestAsync(retryOptions, cancellationToken, () => client.SendAsync(buildRequest.Invoke(), completionOption, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        ///     Sends a request as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient instance.</param>
        /// <param name="buildRequest">Function that builds and returns the request.</param>
        /// <param name="completionOption">An HTTP completion option value that indicates when the operation should be considered completed.</param>
        /// <param name="retryOptions">RetryOptions instance to supply the specific retry and circuit breaker options for this request.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> SendWithRetryAsync(this HttpClient client, Func<Task<HttpRequestMessage>> buildRequest, HttpCompletionOption completionOption, RetryOptions retryOptions, CancellationToken cancellationToken = new CancellationToken())
        {
            // The asynchronous builder is awaited inside the per-attempt lambda. Any async work it
            // does, such as fetching a token or reading a stream, is repeated on each retry. An
            // exception it throws goes through the retry policy like a failed send.
            return await SendRequestAsync(retryOptions, cancellationToken, async () => await client.SendAsync(await buildRequest.Invoke().ConfigureAwait(false), completionOption, cancellationToken).ConfigureAwait(false)).ConfigureAwait(false);
        }

        /// <summary>
        /// Maps RetryOptions to a Transient Fault Handling RetryPolicy. The options object is read
        /// here, so changes made to it after this call do not affect a request already running.
        /// RetryCount is the number of retries after the first attempt. For example, a count of 3
        /// allows up to 4 attempts.
        /// </summary>
        static RetryPolicy GetRetryPolicy(RetryOptions options)
        {
            RetryStrategy retryStrategy;
            RetryPolicy retryPolicy;
            switch (options.RetryStrategyType)
            {
                case RetryStrategyType.ExponentialBackoff:
                    // With ExponentialBackoff, the wait before retry n grows roughly as (2^n − 1)
                    // times Backoff, with random jitter, plus MinBackoff, capped at MaxBackoff.
                    // For example, with MinBackoff 1s, Backoff 2s and a large MaxBackoff, the
                    // waits are about 3s, 7s and 15s. When FirstFastRetry is true, the first retry
                    // happens with no wait.
                    retryStrategy = new ExponentialBackoff(null, options.RetryCount, options.MinBackoff, options.MaxBackoff,
                        options.Backoff, options.FirstFastRetry);

                    retryPolicy = new RetryPolicy(options.TransientErrorDetectionStrategy != null
                        ? options.TransientErrorDetectionStrategy
                        : new HttpTransientErrorDetectionStrategy(options), retryStrategy);
                    break;
                case RetryStrategyType.Fixed:
                    // FixedInterval waits RetryInterval before every retry. For example, with an
                    // interval of 2s and RetryCount 3, the waits are 2s, 2s and 2s. FirstFastRetry
                    // makes the first of them zero.
                    retryStrategy = new FixedInterval(null, options.RetryCount, options.RetryInterval, options.FirstFastRetry);

                    retryPolicy = new RetryPolicy(options.TransientErrorDetectionStrategy != null
                        ? options.TransientErrorDetectionStrategy
                        : new HttpTransientErrorDetectionStrategy(options), retryStrategy);
                    break;
                case RetryStrategyType.Progressive:
                    // Incremental starts at RetryInterval and adds RetryIncrement for each further
                    // retry. For example, with an interval of 1s and an increment of 2s, the waits
                    // are 1s, 3s and 5s.
                    retryStrategy = new Incremental(null, options.RetryCount, options.RetryInterval, options.RetryIncrement,
                        options.FirstFastRetry);

                    retryPolicy = new RetryPolicy(options.TransientErrorDetectionStrategy != null
                        ? options.TransientErrorDetectionStrategy
                        : new HttpTransientErrorDetectionStrategy(options), retryStrategy);
                    break;
                default:
                    // Any RetryStrategyType not listed above gets a policy with no retries. The
                    // request is sent exactly once, though a failed response is still returned
                    // rather than thrown.
                    retryPolicy = RetryPolicy.NoRetry;
                    break;
            }

            return retryPolicy;
        }

        /// <summary>
        /// Runs one request under the retry policy built from retryOptions and returns the final
        /// response. A failed response is returned rather than thrown, while any other exception
        /// from the request or the policy reaches the caller. clientRequest is invoked once per
        /// attempt, so it must build whatever cannot be sent twice.
        /// </summary>
        static async Task<HttpResponseMessage> SendRequestAsync(RetryOptions retryOptions, CancellationToken cancellationToken, Func<Task<HttpResponseMessage>> clientRequest)
        {
            // The options are checked before GetRetryPolicy reads them, because that method
            // dereferences options with no check of its own.
            Guard.IsNull(retryOptions, nameof(retryOptions));

            var retryPolicy = GetRetryPolicy(retryOptions);

            HttpResponseMessage response = null;
            HttpResponseMessage failedResponse = null;
            try
            {
                // The cancellation token is passed to the policy as well as to each request.
                // Cancelling then also stops the wait between attempts, not just the request in
                // flight.
                response = await retryPolicy.ExecuteAsync(async () =>
                {
                    // ConfigureAwait(false) lets the continuation run without the caller's
                    // synchronization context. Without it, a caller that blocks on the returned
                    // task could deadlock.
                    // The failed response of the attempt before is released once it is retried.
                    failedResponse?.Dispose();
                    var httpResponse = await clientRequest.Invoke().ConfigureAwait(false);
                    // A non-success status is not an exception by itself, so the retry policy
                    // would treat it as success and stop. Throwing here is what makes status codes
                    // retryable.
                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        // HttpResponseException carries the failed response with it. The detection
                        // strategy can then judge the status, and the catch below can hand the
                        // response back.
                        failedResponse = httpResponse;
                        throw new HttpResponseException(httpResponse);
                    }

                    return httpResponse;

                }, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpResponseException e)
            {
                // This is reached when the detection strategy judges the failure not transient, or
                // when the retry count is used up. The caller gets the failed response from the
                // last attempt and checks IsSuccessStatusCode itself. Exceptions of other types,
                // such as network errors or cancellation, are not caught and propagate.
                response = e.Response;
            }

            return response;
        }

        /// <summary>
        /// Builds a JSON formatter carrying the shared serializer settings. A new instance is
        /// returned on each call, so no formatter state is shared between requests or attempts.
        /// </summary>
        private static JsonMediaTypeFormatter CreateDefaultJsonFormatter()
        {
            var formatter = new JsonMediaTypeFormatter();
            // The settings are applied to the new formatter before it is returned, so every JSON
            // body sent by this class is serialized with the same shared settings.
            Serialization.SetDefaultJsonSerializerSettings(formatter);
            return formatter;
        }
    }
}
