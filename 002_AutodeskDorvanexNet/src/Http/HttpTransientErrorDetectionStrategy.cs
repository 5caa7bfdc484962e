using System;
using System.Net.Http;
using System.Net;
using Microsoft.Practices.TransientFaultHandling;
using System.Web.Http;

namespace Autodesk.Dorvanex.Net.Http
{
	/// <summary>
	/// Determines whether an instance of an <see cref="HttpResponseException"/> exception
	/// that occurred while attempting to connect to a service represents a transient failure
	/// that should be handled by a retry policy.
	/// </summary>
	public class HttpTransientErrorDetectionStrategy : ITransientErrorDetectionStrategy
	{
		/// <summary>
		/// The options are read each time IsTransient runs, so changes to the RetryOptions instance
		/// take effect without rebuilding this strategy.
		/// </summary>
		RetryOptions _options;

		public HttpTransientErrorDetectionStrategy (RetryOptions options)
		{
			_options = options;
		}

		/// <summary>
		/// Determines whether the HTTP status code is considered transient. Specifically determines if the status code is
		/// contained in the retry options.
		/// </summary>
		/// <param name="ex">
		/// The exception in which to evaluate its HTTP code.
		/// </param>
		/// <returns>
		/// True if the status code(s) match the retry options; whereby these conditions are set to retry on.
		/// </returns>
		public bool IsTransient(Exception ex)
		{
			var httpResponseException = ex as HttpResponseException;
			if (httpResponseException != null)
			{
				// An HttpResponseException without a response is treated as not transient.
				if (httpResponseException.Response == null)
				{
					return false;
				}

				// Note that this returns true if the code is contained in the configured codes, otherwise it will return false, and then check for ranges.

				if (_options.RetryOnCodes.Contains(httpResponseException.Response.StatusCode))
				{
					return true;
				}

				var range = ToRange(httpResponseException.Response.StatusCode);
				if (_options.RetryOnRanges.Contains(range))
				{
					return true;
				}

				return false;
			}

			// Any HttpRequestException is retried, without regard to the options.
			if (ex is HttpRequestException)
			{
				return true;// second retry typically fixes this without any changes.
			}
			// All other exceptions, including timeouts and cancellations, are not retried.
			return false;
		}

		private RetryOptions.StatusCodeRange ToRange(HttpStatusCode statusCode)
		{
			var code = (int) statusCode;
			if (code >= 100 && code <= 199)
				return RetryOptions.StatusCodeRange.Informational1XX;
			if (code >= 200 && code <= 299)
				return RetryOptions.StatusCodeRange.Success2XX;
			if (code >= 300 && code <= 399)
				return RetryOptions.StatusCodeRange.Redirection3XX;
			if (code >= 400 && code <= 499)
				return RetryOptions.StatusCodeRange.ClientError4XX;
			// Every code outside 100–499 falls into this branch, including values below 100 and
			// 600 or above.
			return RetryOptions.StatusCodeRange.ServerError5XX;
		}
	}
}
