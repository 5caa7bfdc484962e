using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Http.ExceptionHandling;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex.Net.Http
{
	/// <summary>
	/// Provides extensions to LogItem when handling error conditions.
	/// </summary>
	public static class LogItemErrorExtensions
	{
		/// <summary>
		/// Sets the specified error context on the LogItem.
		/// </summary>
		/// <param name="item">The LogItem instance.</param>
		/// <param name="context">The error context.</param>
		public static void SetErrorContext(this LogItem item, ExceptionLoggerContext context)
		{
			// A null context leaves the log item unchanged.
			if (context == null)
			{
				return;
			}
			
			// "_" takes the place of any part that is missing, so the text always keeps its
			// "{name:args}" shape.
			var controllerName = "_";
			var actionArgumentsDictionary = "_";

			if (context.ExceptionContext.CatchBlock != null)
			{
				controllerName = context.ExceptionContext.CatchBlock.Name;
			}

			if (context.ExceptionContext.ActionContext != null)
			{
				// An empty or null arguments dictionary gives null, which is replaced by "_".
				actionArgumentsDictionary = ToParametersString(context.ExceptionContext.ActionContext.ActionArguments) ?? "_";
			}

			// The result has the form "{Controller:{a=1,b=2}}", or "{_:_}" when nothing is known.
			item.SetErrorContext("{" + $"{controllerName}:{actionArgumentsDictionary}" + "}", true);
		}

		// Converts a non-empty dictionary to a string of key=value pairs; otherwise returns null.
		private static string ToParametersString( Dictionary<string, object> value)
		{
			if (value == null || value.Count == 0)
			{
				return null;
			}

			StringBuilder sb = new StringBuilder();
			sb.Append("{");
			// Each value is formatted with its own ToString, so a null value shows as "key=".
			var pairs = value.Select(kvp =>  $"{kvp.Key}={kvp.Value}").ToList();

			// Join them all together by commas (but not an extra comma at the end, because eww)
			sb.Append(string.Join(",", pairs));

			sb.Append("}");
			return sb.ToString();
		}
	}
}
