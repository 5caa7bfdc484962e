using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Autodesk.Dorvanex.Diagnostics;
using Newtonsoft.Json;

namespace Autodesk.Dorvanex.Net.Http
{
	/// <summary>
	/// Provides extensions to LogItem for use with HTTP activity.
	/// </summary>
	public static class LogItemHttpExtensions
	{
		/// <summary>
		/// Sets HTTP values for the specified request on the LogItem.
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="request">The HTTP request.</param>
		public static void Http(this LogItem item, HttpRequestMessage request)
		{
			item.AddIncludedFacet(HttpFacet.FacetName);

			var headers = request.Headers;
			// Facet headers are copied before the other HTTP fields are set. HeaderNames decides
			// which headers count as facet headers.
			HeaderNames.CopyFacetHeaders(headers, item);
			
			item.SetHttpMethod(request.Method);
			// The remote IP is the raw X-Forwarded-For list, which may hold several
			// comma-separated addresses. It is not the socket peer.
			item.SetHttpRemoteIp(headers.GetXForwardedFor());
			item.SetHttpRequestHeaders(headers);
			// When there is no content or no known length, 0 is passed, and SetHttpRequestLength
			// then records nothing.
			item.SetHttpRequestLength(request.Content?.Headers.ContentLength ?? 0);
			item.SetHttpUserAgent(request.Headers.UserAgent.ToString());
			item.SetHttpUrl(request.RequestUri);
		}

		/// <summary>
		/// Sets HTTP values for the specified response on the LogItem.
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="response">The HTTP response.</param>
		public static void Http(this LogItem item, HttpResponseMessage response)
		{
			item.AddIncludedFacet(HttpFacet.FacetName);
			// The reason phrase is used as the status, so the log entry keeps the text as well as
			// the numeric code.
			item.SetStatus(response.ReasonPhrase, true);
			item.SetHttpResponseCode(response.StatusCode);
			item.SetHttpResponseHeaders(response.Headers);
		}

		/// <summary>
		/// Sets the response body as a property on the LogItem.
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">the response body from an HTTP response, sent as a string.</param>
		public static void SetHttpResponseContent(this LogItem item, object value)
		{
			item.Properties[HttpFacet.ResponseContent] = value;
		}

		/// <summary>
		/// Sets HTTP form parameters as a property on the LogItem.
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">the form parameters, sent as a string.</param>
		public static void SetHttpFormParameters(this LogItem item, IDictionary<string, string> value)
		{
			item.Properties[HttpFacet.FormParams] = ToFormParametersString(value);
		}

		/// <summary>
		/// Sets the HTTP request method as a property on the LogItem.
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">The request method, sent as an HttpMethod.</param>
		public static void SetHttpMethod(this LogItem item, HttpMethod value)
		{
			item.Properties[HttpFacet.Method] = value.ToString();
		}

		/// <summary>
		/// Sets the HTTP request method as a property on the LogItem.
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">The request method, sent as a string.</param>
		public static void SetHttpMethod(this LogItem item, string value)
		{
			item.Properties[HttpFacet.Method] = value;
		}

		/// <summary>
		/// Sets the HTTP request remote IP origin as a property on the LogItem.
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">The IP origin, e.g., "203.0.113.1".</param>
		public static void SetHttpRemoteIp(this LogItem item, string value)
		{
			item.Properties[HttpFacet.RemoteIp] = value;
		}

		/// <summary>
		/// Sets the HTTP request headers as a property on the LogItem (formatted as "{header=value,header=value,...}".
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">The HTTP headers, sent as an object.</param>
		public static void SetHttpRequestHeaders(this LogItem item, HttpHeaders value)
		{
			item.SetHttpRequestHeaders(value, "x-");
		}

		/// <summary>
		/// Sets the HTTP request headers as a property on the LogItem (formatted as "{header=value,header=value,...}".
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">The HTTP headers, sent as an object.</param>
		/// <param name="headerPrefix">Filters headers that do not start with the specified string.</param>
		public static void SetHttpRequestHeaders(this LogItem item, HttpHeaders value, string headerPrefix)
		{
			headerPrefix = headerPrefix ?? "";
			// The property is written only if at least one header matches the prefix. Otherwise an
			// earlier value is kept. The prefix match ignores case, as header names do.
			if (value != null && value.Any(x => x.Key.StartsWith(headerPrefix, StringComparison.OrdinalIgnoreCase)))
			{
				item.Properties[HttpFacet.RequestHeaders] = ToHeadersString(value, headerPrefix);
			}
		}

		/// <summary>
		/// Sets the HTTP request headers as a property on the LogItem (formatted as "{header=value,header=value,...}".
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">The HTTP headers, sent as an dictionary.</param>
		public static void SetHttpRequestHeaders(this LogItem item, IDictionary<string, string> value)
		{
			item.SetHttpRequestHeaders(value, "x-");
		}

		/// <summary>
		/// Sets the HTTP request headers as a property on the LogItem (formatted as "{header=value,header=value,...}".
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">The HTTP headers, sent as an dictionary.</param>
		/// <param name="headerPrefix">Filters headers that do not start with the specified string.</param>
		public static void SetHttpRequestHeaders(this LogItem item, IDictionary<string, string> value, string headerPrefix)
		{
			headerPrefix = headerPrefix ?? "";
			if (value != null && value.Any(x => x.Key.StartsWith(headerPrefix, StringComparison.OrdinalIgnoreCase)))
			{
				item.Properties[HttpFacet.RequestHeaders] = ToHeadersString(value, headerPrefix);
			}
		}

		/// <summary>
		/// Sets the HTTP request length as a property on the LogItem.
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">The length of the request, sent as a long.</param>
		public static void SetHttpRequestLength(this LogItem item, long value)
		{
			// A length of 0 counts as unknown and is not recorded, so a truly empty body leaves
			// the property unset.
			if (value != 0)
			{
				item.Properties[HttpFacet.RequestLength] = value;
			}
		}

		/// <summary>
		/// Sets the HTTP response code as a property on the LogItem.
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">The HTTP response code, sent as an HttpStatusCode.</param>
		public static void SetHttpResponseCode(this LogItem item, HttpStatusCode value)
		{
			// The code is stored as a number string, for example "404", not as the enum name used
			// by the metrics helpers.
			item.Properties[HttpFacet.ResponseCode] = ((int)value).ToString();
		}

		/// <summary>
		/// Sets the HTTP response headers as a property on the LogItem (formatted as "{header=value,header=value,...}".
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">The HTTP response headers.</param>
		public static void SetHttpResponseHeaders(this LogItem item, HttpHeaders value)
		{
			item.SetHttpResponseHeaders(value, "x-");
		}

		/// <summary>
		/// Sets the HTTP response headers as a property on the LogItem (formatted as "{header=value,header=value,...}".
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">The HTTP response headers, sent as an object.</param>
		/// <param name="headerPrefix">Filters headers that do not start with the specified string.</param>
		public static void SetHttpResponseHeaders(this LogItem item, HttpHeaders value, string headerPrefix)
		{
			headerPrefix = headerPrefix ?? "";
			if (value != null && value.Any(x => x.Key.StartsWith(headerPrefix, StringComparison.OrdinalIgnoreCase)))
			{
				item.Properties[HttpFacet.ResponseHeaders] = ToHeadersString(value, headerPrefix);
			}
		}

		/// <summary>
		/// Sets the HTTP response headers as a property on the LogItem (formatted as "{header=value,header=value,...}".
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">The HTTP response headers, sent as a dictionary.</param>
		public static void SetHttpResponseHeaders(this LogItem item, IDictionary<string, string> value)
		{
			item.SetHttpResponseHeaders(value, "x-");
		}

		/// <summary>
		/// Sets the HTTP response headers as a property on the LogItem (formatted as "{header=value,header=value,...}".
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">The HTTP response headers, sent as an dictionary.</param>
		/// <param name="headerPrefix">Filters headers that do not start with the specified string.</param>
		public static void SetHttpResponseHeaders(this LogItem item, IDictionary<string, string> value, string headerPrefix)
		{
			headerPrefix = headerPrefix ?? "";
			if (value != null && value.Any(x => x.Key.StartsWith(headerPrefix, StringComparison.OrdinalIgnoreCase)))
			{
				item.Properties[HttpFacet.ResponseHeaders] = ToHeadersString(value, headerPrefix);
			}
		}

		/// <summary>
		/// Sets the HTTP User Agent as a property on the LogItem.
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">The user agent of the request, sent as a string.</param>
		public static void SetHttpUserAgent(this LogItem item, string value)
		{
			item.Properties[HttpFacet.UserAgent] = value;
		}

		/// <summary>
		/// Sets the HTTP URL as a property on the LogItem.
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">The url of the request, sent as a Uri.</param>
		public static void SetHttpUrl(this LogItem item, Uri value)
		{
			item.Properties[HttpFacet.Url] = value.ToString();
		}

		/// <summary>
		/// Sets the HTTP version as a property on the LogItem.
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="value">The version of the service requested, sent as a version.</param>
		public static void SetHttpVersion(this LogItem item, Version value)
		{
			item.Properties[HttpFacet.Version] = value.ToString();
		}

		/// <summary>
		/// Sets the origin server property on the LogItem.
		/// </summary>
		/// <remarks>
		/// In an AWS EC2 environment this sets it to the local AWS hostname.
		/// </remarks>
		/// <param name="item">The LogItem instance.</param>
		public static void SetOriginServer(this LogItem item)
		{
			string hostname;
			try
			{
				// On AWS the regular DNS Host Name returns an internal name, which
				// is not super helpful in a logstash environment. Let's use the local hostname
				// as the origin server if we can determine that we're on AWS.
				// The metadata host is the appSettings value "MetadataServiceHost", else the AWS
				// instance metadata address.
				var metaRequest = WebRequest.Create($"http://{System.Configuration.ConfigurationManager.AppSettings["MetadataServiceHost"] ?? "169.254.169.254"}/latest/meta-data/local-hostname");
				// The metadata call is capped at 1000 ms, so a host that does not answer adds
				// about one second before falling back.
				metaRequest.Timeout = 1000;
				// Any failure here, including a timeout, goes to the local DNS host name.
				using (var reader = new StreamReader(metaRequest.GetResponse().GetResponseStream()))
					hostname = reader.ReadToEnd();
			}
			catch (Exception)
			{
				// Maybe we're not on AWS.
				hostname = Dns.GetHostName();
			}

			// This sets a global property, so every LogItem is affected, not just the item it is
			// called on.
			LogItem.GlobalProperties[BaseFacet.OriginServer] = hostname;
		}

		/// <summary>
		/// Copies the headers with the specified name to the properties of the LogItem.
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="headers">A dictionary of HTTP headers.</param>
		public static void AddHttpHeadersAsProperties(this LogItem item, IDictionary<string, string[]> headers)
		{
			foreach (KeyValuePair<string, string[]> pair in headers)
			{
				// Multiple values are joined with "," before redaction. Dropped headers return
				// null and are skipped, so they never become properties.
				var value = RedactedHeaderValue(pair.Key, string.Join(",", pair.Value));
				if (value != null)
				{
					// The header name is used as the property key as it stands, so it can
					// overwrite a facet property that has the same name.
					item.Properties[pair.Key] = value;
				}
			}
		}

		/// <summary>
		/// Copies the headers with the specified name to the properties of the LogItem.
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="headers">A dictionary of HTTP headers.</param>
		public static void AddHttpHeadersAsProperties(this LogItem item, IDictionary<string, string> headers)
		{
			foreach (KeyValuePair<string, string> pair in headers)
			{
				var value = RedactedHeaderValue(pair.Key, string.Join(",", new[] {pair.Value}));
				if (value != null)
				{
					item.Properties[pair.Key] = value;
				}
			}
		}

		private static string ToFormParametersString(IDictionary<string, string> value)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("{");
			var pairs = new List<string>();
			foreach (KeyValuePair<string, string> kvp in value)
			{
				pairs.Add($"{kvp.Key}={kvp.Value}");
			}
			// Pairs are joined with "&" inside braces, for example "{a=1&b=2}". Values are not
			// encoded.
			sb.Append(string.Join("&", pairs));
			sb.Append("}");
			return sb.ToString();
		}

		private static string ToHeadersString(HttpHeaders headers, string headerPrefix)
		{
			IDictionary<string, string> dict = null;
			if (headers != null)
			{
				// Header values are joined with ";" here, but AddHttpHeadersAsProperties joins
				// with ",".
				dict = headers.ToDictionary(h => h.Key, h => string.Join(";", h.Value));
			}
			return ToHeadersString(dict, headerPrefix);
		}

		/// <summary>
		/// Sanitize auth token so that sensitive informations are not logged
		/// </summary>
		/// <param name="value">token data</param>
		/// <returns>Sanitized Auth token</returns>
		private static string SanitizeTokenData(string value)
		{
			try
			{
				var stringBuilder = new StringBuilder();
				using (var stringWriter = new StringWriter(stringBuilder))
				using (var textWriter = new JsonTextWriter(stringWriter))
				using (var tokenReader = new StringReader(value))
				using (var jsonReader = new JsonTextReader(tokenReader))
				{
					while (jsonReader.Read())
					{
						// Each token is copied before its name is checked, so the property name
						// itself stays and only its value is replaced.
						textWriter.WriteToken(jsonReader, false);
						if (jsonReader.TokenType == JsonToken.PropertyName)
						{
							if ((string) jsonReader.Value == "email" || (string) jsonReader.Value == "entitlements" ||
								(string) jsonReader.Value == "firstname" || (string) jsonReader.Value == "lastname" ||
								(string) jsonReader.Value == "username")
							{
								// Skip moves past the whole value, even an object or array, and a
								// single "***" string is written in its place.
								jsonReader.Skip();
								textWriter.WriteToken(JsonToken.String, "***");
							}
						}
					}
				}
				// The output is rewritten compact JSON, so its whitespace can differ from the
				// input even when no field is masked.
				return stringBuilder.ToString();
			}
			catch
			{
				// Failed to parse the token.
				return value;
			}
		}

		/// <summary>
		/// Redacts sensitive security header values from being logged.
		/// </summary>
		/// <remarks>
		/// Sensitive headers are dropped; token data has its personal fields masked.
		/// </remarks>
		/// <param name="name">The name of the HTTP header.</param>
		/// <param name="value">The value of the HTTP header.</param>
		/// <returns>A redacted string or null if the header should not be logged at all.</returns>
		private static string RedactedHeaderValue(string name, string value)
		{
			// The header names are compared without regard to case. A null result tells the
			// callers to leave the header out completely.
			if (name.Equals("x-ads-gateway-secret", StringComparison.OrdinalIgnoreCase) ||
				name.Equals("x-ads-developer-email", StringComparison.OrdinalIgnoreCase) ||
				name.Equals("x-forwarded-for", StringComparison.OrdinalIgnoreCase) ||
				name.Equals("Authorization", StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}
			if (name.Equals("x-ads-token-data", StringComparison.OrdinalIgnoreCase))
			{
				// Null is turned into an empty string. Parsing failures return the input
				// unchanged.
				return SanitizeTokenData(value ?? string.Empty);
			}
			return value;
		}

		private static string ToHeadersString(IDictionary<string, string> headers, string headerPrefix)
		{
			// A null prefix turns filtering off. The public overloads replace null with "" before
			// calling this, so no header is excluded by prefix.
			var list = headers?.Select(header =>
			{
				if (headerPrefix != null && !header.Key.StartsWith(headerPrefix, StringComparison.OrdinalIgnoreCase))
				{
					return null;
				}

				var value = RedactedHeaderValue(header.Key, header.Value);
				if (value == null)
				{
					return null;
				}

				return $"{header.Key}={value}";
			}).Where(s => s != null);
			// When headers is null, this gives "{}".
			return BuildHeaderString(list);
		}

		private static string BuildHeaderString(IEnumerable<string> list)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("{");
			if (list != null)
			{
				sb.Append(string.Join(",", list));
			}
			sb.Append("}");
			return sb.ToString();
		}
	}
}
