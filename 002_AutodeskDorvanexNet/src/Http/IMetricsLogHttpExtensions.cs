using System;
using System.Net;
using System.Net.Http;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex.Net.Http
{
	/// <summary>
	/// Provides extensions to IMetricsLog for use with HTTP activity.
	/// </summary>
	public static class IMetricsLogHttpExtensions
	{
		/// <summary>
		/// Counts an event for a specified service with a specified operation, method, and status.
		/// </summary>
		/// <param name="item">The IMetricsLog instance.</param>
		/// <param name="serviceName">Name of the service being measured, e.g. "PlmItem".</param>
		/// <param name="operation">The operation being performed, e.g. "GET" or "Exists".</param>
		/// <param name="method">The HTTP method being performed against the service, e.g., "GET", "PUT", "DELETE", etc.</param>
		/// <param name="status">The HTTP response status returned from the service, e.g. "200".</param>
		/// <remarks>
		/// Creates and increments a counter named {service}.{operation}.{method}.{status}.
		/// </remarks>
		public static void Count (this IMetricsLog item, string serviceName, string operation, string method, string status)
		{
			// string.Join puts "." between the four parts as given, so an empty part leaves
			// adjacent dots and a part that itself contains a dot adds an extra name segment. For
			// example "PlmItem", "Get", "GET", "200" gives "PlmItem.Get.GET.200".
			item.Count(string.Join(".", serviceName, operation, method, status), 1);
		}

		/// <summary>
		/// Counts an event for a specified service with a specified operation, method, and status.
		/// </summary>
		/// <param name="item">The IMetricsLog instance.</param>
		/// <param name="serviceName">Name of the service being measured, e.g. "PlmItem".</param>
		/// <param name="operation">The operation being performed, e.g. "GET" or "Exists".</param>
		/// <param name="method">The HTTP method being performed against the service, e.g., "GET", "PUT", "DELETE", etc.</param>
		/// <param name="status">The HTTP response status returned from the service, e.g. "200".</param>
		/// <remarks>
		/// Creates and increments a counter named {service}.{operation}.{method}.{status}.
		/// </remarks>
		public static void Count (this IMetricsLog item, string serviceName, string operation, HttpMethod method, HttpStatusCode status)
		{
			// HttpMethod formats as its method text, but HttpStatusCode formats as its enum name,
			// so a 200 becomes "OK" here rather than "200". Counters from this overload therefore
			// never share names with those from the string overload.
			item.Count(string.Join(".", serviceName, operation, method, status), 1);
		}

		/// <summary>
		/// Measures elapsed time of a service with a specified operation, method, and status.
		/// </summary>
		/// <param name="item">The IMetricsLog instance.</param>
		/// <param name="serviceName">Name of the service being measured, e.g. "PlmItem".</param>
		/// <param name="operation">The operation being performed, e.g. "Get" or "Exists".</param>
		/// <param name="method">The HTTP method being performed against the service. e.g. "GET", "PUT",
		/// "DELETE", etc.</param>
		/// <param name="status">The HTTP response status returned from the service, e.g. "200".</param>
		/// <param name="ms">The amount of elapsed time in milliseconds.</param>
		/// <remarks>
		/// Creates a timer named {service}.{operation}.{method}.{status}.
		/// </remarks>
		public static void Time (this IMetricsLog item, string serviceName, string operation, string method, string status, long ms)
		{
			// The name is built the same way as the matching Count overload, so a counter and a
			// timer for one call share the name "{service}.{operation}.{method}.{status}".
			item.Timer(string.Join(".", serviceName, operation, method, status), ms);
		}

		/// <summary>
		/// Measures elapsed time of a service with a specified operation, method, and status.
		/// </summary>
		/// <param name="item">The IMetricsLog instance.</param>
		/// <param name="serviceName">Name of the service being measured, e.g. "PlmItem".</param>
		/// <param name="operation">The operation being performed, e.g. "Get" or "Exists".</param>
		/// <param name="method">The HTTP method being performed against the service. e.g. "GET", "PUT",
		/// "DELETE", etc.</param>
		/// <param name="status">The HTTP response status code returned from the service.</param>
		/// <param name="ms">The amount of elapsed time in milliseconds.</param>
		/// <remarks>
		/// Creates a timer named {service}.{operation}.{method}.{status}.
		/// </remarks>
		public static void Time (this IMetricsLog item, string serviceName, string operation, HttpMethod method, HttpStatusCode status, long ms)
		{
			// The enum-name formatting of the status applies here too, so
			// "PlmItem.Get.GET.NotFound" and "PlmItem.Get.GET.404" are recorded as separate
			// timers.
			item.Timer(string.Join(".", serviceName, operation, method, status), ms);
		}

		/// <summary>
		/// Deprecated. Please use the <see cref="Count(IMetricsLog,string,string,string,string)"/> method instead.
		/// </summary>
		/// <param name="item">The IMetricsLog instance.</param>
		/// <param name="serviceName">Name of the service being measured, e.g. "PlmItem".</param>
		/// <param name="method">The HTTP method being performed against the service, e.g., "GET", "PUT", "DELETE", etc.</param>
		[Obsolete("Please use the Count method instead.")]
		public static void CountError(this IMetricsLog item, string serviceName, HttpMethod method)
		{
			// This legacy name has no status part and ends in a fixed "error" segment, for example
			// "PlmItem.GET.error". It does not line up with names from Count.
			item.Count(string.Format("{0}.{1}.error", serviceName, method), 1);
		}

		/// <summary>
		/// Deprecated. Please use the <see cref="Count(IMetricsLog,string,string,string,string)"/> method instead.
		/// </summary>
		/// <param name="item">The IMetricsLog instance.</param>
		/// <param name="serviceName">Name of the service being measured, e.g. "PlmItem".</param>
		/// <param name="method">The HTTP method being performed against the service, e.g., "GET", "PUT", "DELETE", etc.</param>
		[Obsolete("Please use the Count method instead.")]
		public static void CountRequest(this IMetricsLog item, string serviceName, HttpMethod method)
		{
			// Each call counts once under "{service}.{method}.requests", whatever the outcome.
			item.Count(string.Format("{0}.{1}.requests", serviceName, method), 1);
		}

		/// <summary>
		/// Deprecated. Please use the <see cref="Count(IMetricsLog,string,string,string,string)"/> method instead.
		/// </summary>
		/// <param name="item">The IMetricsLog instance.</param>
		/// <param name="serviceName">Name of the service being measured, e.g. "PlmItem".</param>
		/// <param name="method">The HTTP method being performed against the service, e.g., "GET", "PUT", "DELETE", etc.</param>
		/// <param name="statusCode">The HTTP status code returned from the service</param>
		[Obsolete("Please use the Count method instead.")]
		public static void CountStatusCode(this IMetricsLog item, string serviceName, HttpMethod method, HttpStatusCode statusCode)
		{
			// The "sc_" prefix is followed by the enum name, so a 503 gives
			// "PlmItem.GET.sc_ServiceUnavailable", not "sc_503".
			item.Count(string.Format("{0}.{1}.sc_{2}", serviceName, method, statusCode), 1);
		}

		/// <summary>
		/// Deprecated. Please use the <see cref="Time(IMetricsLog,string,string,string,string,long)"/> method instead.
		/// </summary>
		/// <param name="item">The IMetricsLog instance.</param>
		/// <param name="serviceName">Name of the service being measured, e.g. "PlmItem".</param>
		/// <param name="method">The HTTP method being performed against the service, e.g., "GET", "PUT", "DELETE", etc.</param>
		/// <param name="ms">The amount of elapsed time in milliseconds.</param>
		[Obsolete("Please use the Time method instead.")]
		public static void TimeDuration(this IMetricsLog item, string serviceName, HttpMethod method, long ms)
		{
			// The duration name carries no status part, so successful and failed calls are
			// recorded under the same timer.
			item.Timer(string.Format("{0}.{1}.duration", serviceName, method), ms);
		}

		/// <summary>
		/// Deprecated. Please use the <see cref="Time(IMetricsLog,string,string,string,string,long)"/> method instead.
		/// </summary>
		/// <param name="item">The IMetricsLog instance.</param>
		/// <param name="serviceName">Name of the service being measured, e.g. "PlmItem".</param>
		/// <param name="method">The HTTP method being performed against the service, e.g., "GET", "PUT", "DELETE", etc.</param>
		/// <param name="statusCode">The HTTP status code returned from the service</param>
		/// <param name="ms">The amount of elapsed time in milliseconds.</param>
		[Obsolete("Please use the Time method instead.")]
		public static void TimeDuration(this IMetricsLog item, string serviceName, HttpMethod method, HttpStatusCode statusCode, long ms)
		{
			// This is the per-status variant, for example "PlmItem.GET.sc_OK.duration" with the
			// same ms value.
			item.Timer(string.Format("{0}.{1}.sc_{2}.duration", serviceName, method, statusCode), ms);
		}

		/// <summary>
		/// Deprecated. Please use the <see cref="Count(IMetricsLog,string,string,string,string)"/> method instead.
		/// </summary>
		/// <param name="item">The IMetricsLog instance.</param>
		/// <param name="serviceName">Name of the service being measured, e.g. "PlmItem".</param>
		/// <param name="requestName">The name of the service request, e.g., "GET", "POST", etc.</param>
		[Obsolete("Please use the Count method instead.")]
		public static void CountError(this IMetricsLog item, string serviceName, string requestName)
		{
			// This produces the same format as the HttpMethod overload, so both overloads write to
			// one counter when requestName equals the method text.
			item.Count(string.Format("{0}.{1}.error", serviceName, requestName), 1);
		}

		/// <summary>
		/// Deprecated. Please use the <see cref="Count(IMetricsLog,string,string,string,string)"/> method instead.
		/// </summary>
		/// <param name="item">The IMetricsLog instance.</param>
		/// <param name="serviceName">Name of the service being measured, e.g. "PlmItem".</param>
		/// <param name="requestName">The name of the service request, e.g., "GET", "POST", etc.</param>
		[Obsolete("Please use the Count method instead.")]
		public static void CountRequest(this IMetricsLog item, string serviceName, string requestName)
		{
			// Like the HttpMethod overload, this counts once per request under
			// "{service}.{requestName}.requests".
			item.Count(string.Format("{0}.{1}.requests", serviceName, requestName), 1);
		}

		/// <summary>
		/// Deprecated. Please use the <see cref="Count(IMetricsLog,string,string,string,string)"/> method instead.
		/// </summary>
		/// <param name="item">The IMetricsLog instance.</param>
		/// <param name="serviceName">Name of the service being measured, e.g. "PlmItem".</param>
		/// <param name="requestName">The name of the service request, e.g., "GET", "POST", etc.</param>
		/// <param name="statusCode">The HTTP status code returned from the service</param>
		[Obsolete("Please use the Count method instead.")]
		public static void CountStatusCode(this IMetricsLog item, string serviceName, string requestName, HttpStatusCode statusCode)
		{
			// The status is formatted by enum name here as well, even though requestName is free
			// text.
			item.Count(string.Format("{0}.{1}.sc_{2}", serviceName, requestName, statusCode), 1);
		}

		/// <summary>
		/// Deprecated. Please use the <see cref="Time(IMetricsLog,string,string,string,string,long)"/> method instead.
		/// </summary>
		/// <param name="item">The IMetricsLog instance.</param>
		/// <param name="serviceName">Name of the service being measured, e.g. "PlmItem".</param>
		/// <param name="requestName">The name of the service request, e.g., "GET", "POST", etc.</param>
		/// <param name="ms">The amount of elapsed time in milliseconds.</param>
		[Obsolete("Please use the Time method instead.")]
		public static void TimeDuration(this IMetricsLog item, string serviceName, string requestName, long ms)
		{
			// When requestName is a method name, this shares a timer with the HttpMethod overload.
			item.Timer(string.Format("{0}.{1}.duration", serviceName, requestName), ms);
		}

		/// <summary>
		/// Deprecated. Please use the <see cref="Time(IMetricsLog,string,string,string,string,long)"/> method instead.
		/// </summary>
		/// <param name="item">The IMetricsLog instance.</param>
		/// <param name="serviceName">Name of the service being measured, e.g. "PlmItem".</param>
		/// <param name="requestName">The name of the service request, e.g., "GET", "POST", etc.</param>
		/// <param name="statusCode">The HTTP status code returned from the service</param>
		/// <param name="ms">The amount of elapsed time in milliseconds.</param>
		[Obsolete("Please use the Time method instead.")]
		public static void TimeDuration(this IMetricsLog item, string serviceName, string requestName, HttpStatusCode statusCode, long ms)
		{
			// The name format is "{service}.{requestName}.sc_{status}.duration", with the status
			// given by enum name.
			item.Timer(string.Format("{0}.{1}.sc_{2}.duration", serviceName, requestName, statusCode), ms);
		}
	}
}
