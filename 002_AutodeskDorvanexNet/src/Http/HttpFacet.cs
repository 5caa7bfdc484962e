using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex.Net.Http
{
	/// <summary>
	/// Defines a Facet that will include http-related properties when included into a LogItem. Added via the "Http"
	/// LogItem extension. Note; a shorthand for this might be useful in Facet constructor arguments, however currently
	/// "http" is simply left as a "magic" string that must be used consistently; suggest using the name of this facet as
	/// a string everywhere.
	/// </summary>
	public static class HttpFacet
	{
		// shorthand for middleware teams to use, so they don't have to write "http" everywhere. we just have to be sure
		// to use it everywhere since we won't notice errors if we forget and type the literal "http" in place instead.
		// e.g. "Include(HttpFacet.FacetName)"
		/// <summary>
		/// The FQN of the Facet, in this case, http.
		/// </summary>
		/// <remarks>
		/// Can use either this field, or the literal string "http" when calling Include() to include this Facet in a
		/// LogItem. An extension method helper exists to make this easier, i.e. item.Http().
		/// </remarks>
		public const string FacetName = "http";

		// available fields
		/// <summary>
		/// A list of form parameters (a list of key-value pairs).
		/// </summary>
		public const string FormParams = "http_form_params";

		/// <summary>
		/// The HTTP method (GET, PUT, etc.)
		/// </summary>
		public const string Method = "http_method";

		/// <summary>
		/// The IP address associated with the request (comes from X-Forwarded-For request header).
		/// </summary>
		public const string RemoteIp = "http_remoteip";

		/// <summary>
		/// The HTTP request headers (comes from header prefixed with "x-").
		/// </summary>
		public const string RequestHeaders = "http_request_headers";

		/// <summary>
		/// The length in bytes of the HTTP request.
		/// </summary>
		public const string RequestLength = "http_request_len";

		/// <summary>
		/// The response status code.
		/// </summary>
		public const string ResponseCode = "http_response_code";

		/// <summary>
		/// The HTTP response headers (comes from headers prefixed with "x-").
		/// </summary>
		public const string ResponseHeaders = "http_response_headers";

		/// <summary>
		/// The user agent (comes from the User-Agent request header).
		/// </summary>
		public const string UserAgent = "http_user_agent";

		/// <summary>
		/// The URL (or URI).
		/// </summary>
		public const string Url = "http_url";

		/// <summary>
		/// The OM protocol version.
		/// </summary>
		public const string Version = "http_version";

		/// <summary>
		/// The response body.
		/// </summary>
		public const string ResponseContent = "http_response_content";

		/// <summary>
		/// An IEnumerable of the required fields.
		/// </summary>
		public static IEnumerable<string> RequiredFields => _requiredFields;

		/// <summary>
		/// This lists the fields that must be present on an http-faceted entry. Version is among
		/// them, but Http(request) never sets it.
		/// </summary>
		static readonly string[] _requiredFields = {Method, RemoteIp, ResponseCode, Url, Version};
	}
}
