using System.Runtime.CompilerServices;

namespace Autodesk.Dorvanex.Diagnostics
{
	using System;
	using System.Collections.Generic;

    /// <summary>
    /// Contains Extensions to the <see cref="LogItem"/> methods to support <see cref="ErrorFacet"/> implementation.
    /// </summary>
	public static class LogItemErrorExtensions
	{
		/// <summary>
		/// Set Error Information on the current Request instance.
		/// </summary>
		/// <param name="callingMethod">Memeber calling this method.</param>
		/// <param name="callingFilePath">File path of the calling member.</param>
		/// <param name="callingLineNumber">Line Number of the calling member.</param>
		public static void Error(
			this LogItem item,
			string description,
			[CallerMemberName] string callingMethod = null,
			[CallerFilePath] string callingFilePath = null,
			[CallerLineNumber] int callingLineNumber = 0)
		{
			// Unlike the other setters, the traceback is written straight through the indexer, so
			// it always overwrites an earlier value.
			item.AddIncludedFacet(ErrorFacet.FacetName);
			// The overwrite flag is true, so a second Error call replaces the first description
			// instead of keeping it.
			item.SetErrorDescription(description, true);
			item.Properties[ErrorFacet.Traceback] = FormatString(callingMethod, callingFilePath, callingLineNumber);
		}

		/// <summary>
		/// Set Error Information on the current Request instance.
		/// </summary>
		/// <param name="callingMethod">Memeber calling this method.</param>
		/// <param name="callingFilePath">File path of the calling member.</param>
		/// <param name="callingLineNumber">Line Number of the calling member.</param>
		public static void Error(
			this LogItem item,
			Exception ex,
			[CallerMemberName] string callingMethod = null,
			[CallerFilePath] string callingFilePath = null,
			[CallerLineNumber] int callingLineNumber = 0)
		{
			// The caller information is passed on explicitly; otherwise the inner Error call would
			// record this method and its own line rather than the original caller.
			item.Error(ExceptionRenderer.DescribeException(ex), callingMethod, callingFilePath, callingLineNumber);
		}

		/// <summary>
		/// Sets Error context on the current method call.
		/// </summary>
		/// <param name="value">Value to be set for of <see cref="ErrorFacet.Context"/>.</param>
		/// <param name="overwrite">Overwrite existing value or not, Default value is <see cref="true"/>.</param>
		public static void SetErrorContext(this LogItem item, string value, bool overwrite = true) => item.SetProperty(ErrorFacet.Context, value, overwrite);

		/// <summary>
		/// Sets Error code on the current method call.
		/// E.g. Http response status code value could be the <see cref="ErrorFacet.Code"/>.
		/// </summary>
		/// <param name="value">Value to be set for of <see cref="ErrorFacet.Code"/>.</param>
		/// <param name="overwrite">Overwrite existing value or not, Default value is <see cref="true"/>.</param>
		public static void SetErrorCode(this LogItem item, string value, bool overwrite = true) => item.SetProperty(ErrorFacet.Code, value, overwrite);

		/// <summary>
		/// Sets Error Description on the current method call.
		/// E.g. Error message for given errror <see cref="ErrorFacet.Code"/>.
		/// </summary>
		/// <param name="value">Value to be set for of <see cref="ErrorFacet.Description"/>.</param>
		/// <param name="overwrite">Overwrite existing value or not, Default value is <see cref="true"/>.</param>
		public static void SetErrorDescription(this LogItem item, string value, bool overwrite = true) => item.SetProperty(ErrorFacet.Description, value, overwrite);

		/// <summary>
		/// Sets Error <see cref="ErrorFacet.Traceback"/> the current method call/request execution.
		/// </summary>
		/// <param name="callingMethod">Memeber calling this method.</param>
		/// <param name="callingFilePath">File path of the calling member.</param>
		/// <param name="callingLineNumber">Line Number of the calling member.</param>
		public static void SetErrorTraceback(
			this LogItem item,
			[CallerMemberName] string callingMethod = null,
			[CallerFilePath] string callingFilePath = null,
			[CallerLineNumber] int callingLineNumber = 0)
		{
			// The attributes capture the direct caller of this method, so wrapping it in a helper
			// records the helper's location instead.
			item.SetProperty(ErrorFacet.Traceback, FormatString(callingMethod, callingFilePath, callingLineNumber), true);
		}

		private static string FormatString(string callingMethod, string callingFilePath, int callingLineNumber)
		{
			// Order is method, line, file, e.g. "Save,42,C:\src\Repo.cs", which differs from the
			// parameter order.
			return string.Format("{0},{1},{2}", callingMethod, callingLineNumber, callingFilePath);
		}
	}

	/// <summary>
	/// Facet provides definitions for common constants used in the logging spec.
	/// </summary>
	public static class ErrorFacet
	{
		static ErrorFacet()
		{
			// Description and Traceback are what both Error overloads set, so either overload
			// satisfies this list.
			_requiredFields = new[]
			{
				Description,
				Traceback
			};

		}

		/// <summary>
		/// Gets a collection of fields that <see cref="ApplicationLogItem"/> expects to be set.
		/// </summary>
		/// <value>All required fields.</value>
		public static IEnumerable<string> RequiredFields => _requiredFields;


		public const string FacetName = "error";
		public const string Code = "error_code";
		public const string Description = "error_description";
		public const string Traceback = "error_traceback";
		public const string Context = "error_context";

		private static readonly string[] _requiredFields;
	}
}
