using System;
using Serilog;

namespace ZenveVia.Common.Tools.Logging
{
    /// <seealso cref="ZenveVia.Common.Tools.ICustomLogger" />
    public class SerilogCustomLogger : ICustomLogger
    {
        /// <param name="message">The message.</param>
        public void Information(string message)
        {
            // Forwards to the static Log, so output goes wherever Log.Logger is configured at call
            // time. The message is parsed as a template, so braces in it become properties.
            Log.Information(message);
        }

        /// <param name="message">The message.</param>
        public void Error(string message)
        {
            Log.Error(message);
        }

        /// <param name="exception">The exception.</param>
        /// <param name="message">The message.</param>
        public void Error(Exception exception, string message)
        {
            Log.Error(exception, message);
        }
    }
}
