using System;
using System.Linq;
using System.Net.Http.Headers;

namespace Autodesk.Dorvanex.Net.Http
{
	/// <summary>
	/// Provides extensions for retrieving HTTP header data
	/// </summary>
	public static class HttpHeadersExtensions
	{
		/// <summary>
		/// Attempts to retrieve a header value given a header name
		/// </summary>
		/// <param name="headers"> headers to search </param>
		/// <param name="name">
		/// case-insensitive name of header to retrieve
		/// </param>
		/// <param name="value">
		/// the first value of the requested header if found, otherwise null
		/// </param>
		/// <returns> true if a value was found, otherwise false </returns>
		public static bool TryGetValue(this HttpHeaders headers, string name, out string value)
		{
			value = null;
			System.Collections.Generic.IEnumerable<string> values;
			// HttpHeaders.TryGetValues matches header names without regard to case. It throws on a
			// name that is not valid as a header name.
			var hasValue = headers.TryGetValues(name, out values);
			if (hasValue)
			{
				// Only the first value is kept. Any further values for the same header are
				// ignored.
				value = values.FirstOrDefault();
			}
			return hasValue;
		}

		/// <summary>
		/// Attempts to retrieve a header value given a header name
		/// </summary>
		/// <typeparam name="T"> type of the value </typeparam>
		/// <param name="headers"> headers to search </param>
		/// <param name="name">
		/// case-insensitive name of header to retrieve
		/// </param>
		/// <param name="value">
		/// the first value of the requested header if found, otherwise null
		/// </param>
		/// <returns> true if a value was found, otherwise false </returns>
		public static bool TryGetValue<T>(this HttpHeaders headers, string name, out T value)
		{
			value = default(T);
			string headerValue;
			var hasValue = headers.TryGetValue(name, out headerValue);
			// True is returned even when the value is null and value is left at its default, so
			// true does not mean a converted value.
			if (hasValue && headerValue != null)
			{
				// Convert.ChangeType throws on text it cannot parse, for example "abc" to int. No
				// error is caught here.
				value = (T)Convert.ChangeType(headerValue, typeof(T));
			}
			return hasValue;
		}
	}
}
