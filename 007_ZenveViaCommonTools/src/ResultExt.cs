using System;
using Serilog;

namespace ZenveVia.Common.Tools
{
    /// <summary>
    /// Error handlers for Result.Try: each logs the exception under the operation's name and turns it
    /// into the failure's message.
    /// </summary>
    public static class ResultExt
    {
        public static Func<Exception, string> LogWarning(string operation) => exception =>
        {
            Log.Warning(exception, "{Operation} failed", operation);
            return $"{operation}: {exception.Message}";
        };

        public static Func<Exception, string> LogError(string operation) => exception =>
        {
            Log.Error(exception, "{Operation} failed", operation);
            return $"{operation}: {exception.Message}";
        };
    }
}
