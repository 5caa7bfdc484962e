using System.Net.Http.Headers;

namespace Autodesk.Dorvanex.Net.Http
{
	/// <summary>
	/// Provides extensions to HttpRequestHeaders for use in HTTP calls.
	/// </summary>
	public static class HttpRequestHeadersExtensions
	{
		/// <summary>
		/// Inserts the x-ads-consumer-src header.
		/// </summary>
		/// <param name="headers">The HttpRequestHeaders object.</param>
		/// <param name="value">The value being sent in the header.</param>
		public static void AddConsumerSource(this HttpRequestHeaders headers, string value)
		{
			// Add is validated and throws on a value that is not valid for a header. A second call
			// adds another value instead of replacing the first.
			headers.Add("x-ads-consumer-src", value);
		}

		/// <summary>
		/// Gets the x-ads-acm-relatedsubjects header.
		/// </summary>
		/// <param name="headers">The HttpRequestHeaders object.</param>
		/// <returns>The value of the requested x-ads-acm-relatedsubjects header, if it exists; otherwise, NULL.</returns>
		public static string GetAcmRelatedSubjects(this HttpRequestHeaders headers)
		{
			string value;
			// All the Get* helpers below return only the first value of their header, or null when
			// the header is missing.
			return (headers.TryGetValue("x-ads-acm-relatedsubjects", out value))
				? value
				: null;
		}

		/// <summary>
		/// Gets the x-ads-acm-namespace header.
		/// </summary>
		/// <param name="headers">The HttpRequestHeaders object.</param>
		/// <returns>The value of the requested x-ads-acm-namespace header, if it exists; otherwise, NULL.</returns>
		public static string GetAcmNamespace(this HttpRequestHeaders headers)
		{
			string value;
			return (headers.TryGetValue("x-ads-acm-namespace", out value))
				? value
				: null;
		}

		/// <summary>
		/// Gets the x-ads-ctx-identity header.
		/// </summary>
		/// <param name="headers">The HttpRequestHeaders object.</param>
		/// <returns>The value of the requested x-ads-ctx-identity header, if it exists; otherwise, NULL.</returns>
		public static string GetContextIdentity(this HttpRequestHeaders headers)
		{
			string value;
			return (headers.TryGetValue("x-ads-ctx-identity", out value))
				? value
				: null;
		}

		/// <summary>
		/// Gets the x-ads-ctx-user header.
		/// </summary>
		/// <param name="headers">The HttpRequestHeaders object.</param>
		/// <returns>The value of the requested x-ads-ctx-user header, if it exists; otherwise, NULL.</returns>
		public static string GetContextUser(this HttpRequestHeaders headers)
		{
			string value;
			return (headers.TryGetValue("x-ads-ctx-user", out value))
				? value
				: null;
		}

		/// <summary>
		/// Get the x-ads-correlation-id header.
		/// </summary>
		/// <param name="headers">The HttpRequestHeaders object.</param>
		/// <returns>
		/// The value of the requested x-ads-correlation-id header, if it exists; otherwise, NULL.
		/// </returns>
		public static string GetCorrelationId(this HttpRequestHeaders headers)
		{
			string value;
			return (headers.TryGetValue("x-ads-correlation-id", out value))
				? value
				: null;
		}

		/// <summary>
		/// Get the x-ads-request-id header.
		/// </summary>
		/// <param name="headers">The HttpRequestHeaders object.</param>
		/// <returns>
		/// The value of the requested x-ads-request-id header, if it exists; otherwise, NULL.
		/// </returns>
		public static string GetRequestId(this HttpRequestHeaders headers)
		{
			string value;
			return (headers.TryGetValue("x-ads-request-id", out value))
				? value
				: null;
		}

		/// <summary>
		/// Gets the x-ads-ctx-session header.
		/// </summary>
		/// <param name="headers">The HttpRequestHeaders object.</param>
		/// <returns>The value of the requested x-ads-ctx-session header, if it exists; otherwise, NULL.</returns>
		public static string GetContextSession(this HttpRequestHeaders headers)
		{
			string value;
			return (headers.TryGetValue("x-ads-ctx-session", out value))
				? value
				: null;
		}

		/// <summary>
		/// Gets the x-ads-ctx-tenant header.
		/// </summary>
		/// <param name="headers">The HttpRequestHeaders object.</param>
		/// <returns>The value of the requested x-ads-ctx-tenant header, if it exists; otherwise, NULL.</returns>
		public static string GetContextTenant(this HttpRequestHeaders headers)
		{
			string value;
			return (headers.TryGetValue("x-ads-ctx-tenant", out value))
				? value
				: null;
		}

		/// <summary>
		/// Gets the x-ads-ctx-job header.
		/// </summary>
		/// <param name="headers">The HttpRequestHeaders object.</param>
		/// <returns>The value of the requested x-ads-ctx-job header, if it exists; otherwise, NULL.</returns>
		public static string GetContextJob(this HttpRequestHeaders headers)
		{
			string value;
			return (headers.TryGetValue("x-ads-ctx-job", out value))
				? value
				: null;
		}

		/// <summary>
		/// Gets the x-ads-ctx-call header.
		/// </summary>
		/// <param name="headers">The HttpRequestHeaders object.</param>
		/// <returns>The value of the requested x-ads-ctx-call header, if it exists; otherwise, NULL.</returns>
		public static string GetContextCall(this HttpRequestHeaders headers)
		{
			string value;
			return (headers.TryGetValue("x-ads-ctx-call", out value))
				? value
				: null;
		}

		/// <summary>
		/// Gets the x-ads-consumer-src header.
		/// </summary>
		/// <param name="headers">The HttpRequestHeaders object.</param>
		/// <returns>The value of the requested x-ads-consumer-src header, if it exists; otherwise, NULL.</returns>
		public static string GetConsumerSource(this HttpRequestHeaders headers)
		{
			string value;
			return (headers.TryGetValue("x-ads-consumer-src", out value))
				? value
				: null;
		}

		/// <summary>
		/// Gets the X-Forwarded-For header.
		/// </summary>
		/// <param name="headers">The HttpRequestHeaders object.</param>
		/// <returns>The value of the requested X-Forwarded-For header, if it exists; otherwise, NULL.</returns>
		public static string GetXForwardedFor(this HttpRequestHeaders headers)
		{
			System.Collections.Generic.IEnumerable<string> headerValues;
			// Unlike the other getters, this joins every value with ",", so repeated
			// X-Forwarded-For headers are kept in order.
			return (headers.TryGetValues("X-Forwarded-For", out headerValues))
				? string.Join(",", headerValues)
				: null;
		}

		/// <summary>
		/// Gets the X-Forwarded-Port header.
		/// </summary>
		/// <param name="headers">The HttpRequestHeaders object.</param>
		/// <returns>The value of the requested X-Forwarded-Port header, if it exists; otherwise, -1.</returns>
		public static int GetXForwardedPort(this HttpRequestHeaders headers)
		{
			// A header that is present but not numeric returns -1.
			int value = -1;
			string text;
			return (headers.TryGetValue("X-Forwarded-Port", out text) && int.TryParse(text, out value))
				? value
				: -1;
		}

		/// <summary>
		/// Gets the X-Forwarded-Proto header.
		/// </summary>
		/// <param name="headers">The HttpRequestHeaders object.</param>
		/// <returns>The value of the requested X-Forwarded-Proto header, if it exists; otherwise, NULL.</returns>
		public static string GetXForwardedProto(this HttpRequestHeaders headers)
		{
			string value;
			return (headers.TryGetValue("X-Forwarded-Proto", out value))
				? value
				: null;
		}
	}
}
