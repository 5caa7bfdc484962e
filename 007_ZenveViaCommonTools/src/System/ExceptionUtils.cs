using System;

namespace System
{
    /// <summary>
    /// Extension methods for Exception.
    /// </summary>
    public static class ExceptionUtils
    {
        /// <summary>
        /// Returns exeption with all inner messages but without stack trace.
        /// </summary>
        public static string ToStringWithoutStack(this Exception exception)
        {
            // Despite the name, this holds only messages. The loop appends at most 10 inner
            // messages, joined by " ---> ".
            string stackTrace = exception.Message;
            var count = 0;
            while (exception.InnerException != null && count++ < 10) // limit inner messages to max 10
            {
                exception = exception.InnerException;
                stackTrace += string.Format(" ---> {0}", exception.Message);
            }
            return stackTrace;
        }
    }
}
