using System;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    /// A logger: a level check and the message, formatted-message and exception overloads for each
    /// level. <see cref="AbstractLog"/> implements it.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Each Is…Enabled check tells whether that level would be written, so a caller can test it
        /// before composing a costly message.
        /// </summary>
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
        /// <summary>
        /// The message is an object, so any value can be passed, and the implementation turns it
        /// into text.
        /// </summary>
        void Debug(object message);
        void Debug(object message, Exception exception);
        /// <summary>
        /// The IFormatProvider overloads format with that provider. The others leave the culture to
        /// the implementation.
        /// </summary>
        void DebugFormat(IFormatProvider formatProvider, string format, params object[] args);
        /// <summary>
        /// The overloads with one, two or three fixed arguments let a call avoid allocating the
        /// params array.
        /// </summary>
        void DebugFormat(string format, object arg0, object arg1, object arg2);
        void DebugFormat(string format, object arg0, object arg1);
        void DebugFormat(string format, object arg0);
        void DebugFormat(string format, params object[] args);
        void Info(object message);
        void Info(object message, Exception exception);
        void InfoFormat(IFormatProvider formatProvider, string format, params object[] args);
        void InfoFormat(string format, params object[] args);
        void InfoFormat(string format, object arg0, object arg1, object arg2);
        void InfoFormat(string format, object arg0, object arg1);
        void InfoFormat(string format, object arg0);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void WarnFormat(IFormatProvider formatProvider, string format, params object[] args);
        void WarnFormat(string format, params object[] args);
        void WarnFormat(string format, object arg0, object arg1, object arg2);
        void WarnFormat(string format, object arg0, object arg1);
        void WarnFormat(string format, object arg0);
        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormat(IFormatProvider formatProvider, string format, params object[] args);
        void ErrorFormat(string format, params object[] args);
        void ErrorFormat(string format, object arg0);
        void ErrorFormat(string format, object arg0, object arg1);
        void ErrorFormat(string format, object arg0, object arg1, object arg2);
        void Fatal(object message);
        void Fatal(object message, Exception exception);
        void FatalFormat(IFormatProvider formatProvider, string format, params object[] args);
        void FatalFormat(string format, params object[] args);
        void FatalFormat(string format, object arg0, object arg1, object arg2);
        void FatalFormat(string format, object arg0, object arg1);
        void FatalFormat(string format, object arg0);
    }
}
