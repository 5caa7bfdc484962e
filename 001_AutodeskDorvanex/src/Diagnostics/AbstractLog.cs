using System;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    /// Provides a default implementation of the <see cref="ILog"/> interface
    /// that calls an action for every message received.
    /// </summary>
    public abstract class AbstractLog : ILog
    {
        private readonly Action<LogLevel, object, Exception> write;

        /// <summary>
        /// Name of the log instance.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Implements the level check in accordance with <see cref="ILog.IsDebugEnabled"/>.
        /// </summary>
        public abstract bool IsDebugEnabled { get; }

        /// <summary>
        /// Implements the level check in accordance with <see cref="ILog.IsInfoEnabled"/>.
        /// </summary>
        public abstract bool IsInfoEnabled { get; }

        /// <summary>
        /// Implements the level check in accordance with <see cref="ILog.IsWarnEnabled"/>.
        /// </summary>
        public abstract bool IsWarnEnabled { get; }

        /// <summary>
        /// Implements the level check in accordance with <see cref="ILog.IsErrorEnabled"/>.
        /// </summary>
        public abstract bool IsErrorEnabled { get; }

        /// <summary>
        /// Implements the level check in accordance with <see cref="ILog.IsFatalEnabled"/>.
        /// </summary>
        public abstract bool IsFatalEnabled { get; }

        /// <summary>
        /// Without a handler, messages go to WriteInternal of the subclass. A supplied handler
        /// replaces it entirely and WriteInternal is never called.
        /// </summary>
        protected AbstractLog(string name = null, Action<LogLevel, object, Exception> writeHandler = null)
        {
            Name = name;
            // The delegate is bound while the base constructor runs, before the subclass
            // constructor has run.
            write = writeHandler ?? WriteInternal;
        }

        protected abstract void WriteInternal(LogLevel level, object message, Exception exception);

        /// <summary>
        /// Implements debug message passthrough.
        /// <seealso cref="ILog.Debug(object)"/>
        /// </summary>
        public virtual void Debug(object message)
        {
            // The level check comes first, so a disabled level costs only the check and no write.
            if (IsDebugEnabled)
            {
                write(LogLevel.Debug, message, null);
            }
        }

        /// <summary>
        /// Implements debug message passthrough, including the exception.
        /// <seealso cref="ILog.Debug(object, Exception)"/>
        /// </summary>
        public virtual void Debug(object message, Exception exception)
        {
            if (IsDebugEnabled)
            {
                write(LogLevel.Debug, message, exception);
            }
        }

        /// <summary>
        /// Implements debug message formatting.
        /// <seealso cref="ILog.DebugFormat(IFormatProvider, string, object[])"/>
        /// </summary>
        public virtual void DebugFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            // Formatting runs only inside the enabled check, so format arguments are not turned to
            // strings at disabled levels.
            if (IsDebugEnabled)
            {
                write(LogLevel.Debug, string.Format(formatProvider, format, args), null);
            }
        }

        /// <summary>
        /// Implements debug message formatting.
        /// <seealso cref="ILog.DebugFormat(string, object, object, object)"/>
        /// </summary>
        public virtual void DebugFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsDebugEnabled)
            {
                // A null format provider makes string.Format use the current culture. A bad format
                // string throws FormatException out of the logging call.
                write(LogLevel.Debug, string.Format(null, format, arg0, arg1, arg2), null);
            }
        }

        /// <summary>
        /// Implements debug message formatting.
        /// <seealso cref="ILog.DebugFormat(string, object, object)"/>
        /// </summary>
        public virtual void DebugFormat(string format, object arg0, object arg1)
        {
            if (IsDebugEnabled)
            {
                write(LogLevel.Debug, string.Format(null, format, arg0, arg1), null);
            }
        }

        /// <summary>
        /// Implements debug message formatting.
        /// <seealso cref="ILog.DebugFormat(string, object)"/>
        /// </summary>
        public virtual void DebugFormat(string format, object arg0)
        {
            if (IsDebugEnabled)
            {
                write(LogLevel.Debug, string.Format(null, format, arg0), null);
            }
        }

        /// <summary>
        /// Implements debug message formatting.
        /// <seealso cref="ILog.DebugFormat(string, object[])"/>
        /// </summary>
        public virtual void DebugFormat(string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                write(LogLevel.Debug, string.Format(null, format, args), null);
            }
        }

        /// <summary>
        /// Implements information message passthrough.
        /// <seealso cref="ILog.Info(object)"/>
        /// </summary>
        public virtual void Info(object message)
        {
            if (IsInfoEnabled)
            {
                write(LogLevel.Info, message, null);
            }
        }

        /// <summary>
        /// Implements information message passthrough.
        /// <seealso cref="ILog.Info(object, Exception)"/>
        /// </summary>
        public virtual void Info(object message, Exception exception)
        {
            if (IsInfoEnabled)
            {
                write(LogLevel.Info, message, exception);
            }
        }

        /// <summary>
        /// Implements information message formatting.
        /// <seealso cref="ILog.InfoFormat(IFormatProvider, string, object[])"/>
        /// </summary>
        public virtual void InfoFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsInfoEnabled)
            {
                write(LogLevel.Info, string.Format(formatProvider, format, args), null);
            }
        }

        /// <summary>
        /// Implements information message formatting.
        /// <seealso cref="ILog.InfoFormat(string, object[])"/>
        /// </summary>
        public virtual void InfoFormat(string format, params object[] args)
        {
            if (IsInfoEnabled)
            {
                write(LogLevel.Info, string.Format(null, format, args), null);
            }
        }

        /// <summary>
        /// Implements information message formatting.
        /// <seealso cref="ILog.InfoFormat(string, object, object, object)"/>
        /// </summary>
        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            // These fixed-argument overloads are not virtual, unlike the Debug ones, so subclasses
            // cannot override them.
            if (IsInfoEnabled)
            {
                write(LogLevel.Info, string.Format(null, format, arg0, arg1, arg2), null);
            }
        }

        /// <summary>
        /// Implements information message formatting.
        /// <seealso cref="ILog.InfoFormat(string, object, object)"/>
        /// </summary>
        public void InfoFormat(string format, object arg0, object arg1)
        {
            if (IsInfoEnabled)
            {
                write(LogLevel.Info, string.Format(null, format, arg0, arg1), null);
            }
        }

        /// <summary>
        /// Implements information message formatting.
        /// <seealso cref="ILog.InfoFormat(string, object)"/>
        /// </summary>
        public void InfoFormat(string format, object arg0)
        {
            if (IsInfoEnabled)
            {
                write(LogLevel.Info, string.Format(null, format, arg0), null);
            }
        }

        /// <summary>
        /// Implements warning message passthrough.
        /// <seealso cref="ILog.Warn(object)"/>
        /// </summary>
        public virtual void Warn(object message)
        {
            if (IsWarnEnabled)
            {
                write(LogLevel.Warn, message, null);
            }
        }

        /// <summary>
        /// Implements warning message passthrough.
        /// <seealso cref="ILog.Warn(object, Exception)"/>
        /// </summary>
        public virtual void Warn(object message, Exception exception)
        {
            if (IsWarnEnabled)
            {
                write(LogLevel.Warn, message, exception);
            }
        }

        /// <summary>
        /// Implements warning message formatting.
        /// <seealso cref="ILog.WarnFormat(IFormatProvider, string, object[])"/>
        /// </summary>
        public virtual void WarnFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                write(LogLevel.Warn, string.Format(formatProvider, format, args), null);
            }
        }

        /// <summary>
        /// Implements warning message formatting.
        /// <seealso cref="ILog.WarnFormat(string, object[])"/>
        /// </summary>
        public virtual void WarnFormat(string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                write(LogLevel.Warn, string.Format(null, format, args), null);
            }
        }

        /// <summary>
        /// Implements warning message formatting.
        /// <seealso cref="ILog.WarnFormat(string, object, object, object)"/>
        /// </summary>
        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsWarnEnabled)
            {
                write(LogLevel.Warn, string.Format(null, format, arg0, arg1, arg2), null);
            }
        }

        /// <summary>
        /// Implements warning message formatting.
        /// <seealso cref="ILog.WarnFormat(string, object, object)"/>
        /// </summary>
        public void WarnFormat(string format, object arg0, object arg1)
        {
            if (IsWarnEnabled)
            {
                write(LogLevel.Warn, string.Format(null, format, arg0, arg1), null);
            }
        }

        /// <summary>
        /// Implements warning message formatting.
        /// <seealso cref="ILog.WarnFormat(string, object)"/>
        /// </summary>
        public void WarnFormat(string format, object arg0)
        {
            if (IsWarnEnabled)
            {
                write(LogLevel.Warn, string.Format(null, format, arg0), null);
            }
        }

        /// <summary>
        /// Implements error message passthrough.
        /// <seealso cref="ILog.Error(object)"/>
        /// </summary>
        public virtual void Error(object message)
        {
            if (IsErrorEnabled)
            {
                write(LogLevel.Error, message, null);
            }
        }

        /// <summary>
        /// Implements error message passthrough.
        /// <seealso cref="ILog.Error(object, Exception)"/>
        /// </summary>
        public virtual void Error(object message, Exception exception)
        {
            if (IsErrorEnabled)
            {
                write(LogLevel.Error, message, exception);
            }
        }

        /// <summary>
        /// Implements error message formatting.
        /// <seealso cref="ILog.ErrorFormat(IFormatProvider, string, object[])"/>
        /// </summary>
        public virtual void ErrorFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                write(LogLevel.Error, string.Format(formatProvider, format, args), null);
            }
        }

        /// <summary>
        /// Implements error message formatting.
        /// <seealso cref="ILog.ErrorFormat(string, object[])"/>
        /// </summary>
        public virtual void ErrorFormat(string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                write(LogLevel.Error, string.Format(null, format, args), null);
            }
        }

        /// <summary>
        /// Implements error message formatting.
        /// <seealso cref="ILog.ErrorFormat(string, object)"/>
        /// </summary>
        public void ErrorFormat(string format, object arg0)
        {
            if (IsErrorEnabled)
            {
                write(LogLevel.Error, string.Format(null, format, arg0), null);
            }
        }

        /// <summary>
        /// Implements error message formatting.
        /// <seealso cref="ILog.ErrorFormat(string, object, object)"/>
        /// </summary>
        public void ErrorFormat(string format, object arg0, object arg1)
        {
            if (IsErrorEnabled)
            {
                write(LogLevel.Error, string.Format(null, format, arg0, arg1), null);
            }
        }

        /// <summary>
        /// Implements error message formatting.
        /// <seealso cref="ILog.ErrorFormat(string, object, object, object)"/>
        /// </summary>
        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsErrorEnabled)
            {
                write(LogLevel.Error, string.Format(null, format, arg0, arg1, arg2), null);
            }
        }

        /// <summary>
        /// Implements fatal message passthrough.
        /// <seealso cref="ILog.Fatal(object)"/>
        /// </summary>
        public virtual void Fatal(object message)
        {
            if (IsFatalEnabled)
            {
                write(LogLevel.Fatal, message, null);
            }
        }

        /// <summary>
        /// Implements fatal message passthrough.
        /// <seealso cref="ILog.Fatal(object, Exception)"/>
        /// </summary>
        public virtual void Fatal(object message, Exception exception)
        {
            if (IsFatalEnabled)
            {
                write(LogLevel.Fatal, message, exception);
            }
        }

        /// <summary>
        /// Implements fatal message formatting.
        /// <seealso cref="ILog.FatalFormat(IFormatProvider, string, object[])"/>
        /// </summary>
        public virtual void FatalFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsFatalEnabled)
            {
                write(LogLevel.Fatal, string.Format(formatProvider, format, args), null);
            }
        }

        /// <summary>
        /// Implements fatal message formatting.
        /// <seealso cref="ILog.FatalFormat(string, object[])"/>
        /// </summary>
        public virtual void FatalFormat(string format, params object[] args)
        {
            if (IsFatalEnabled)
            {
                write(LogLevel.Fatal, string.Format(null, format, args), null);
            }
        }

        /// <summary>
        /// Implements fatal message formatting.
        /// <seealso cref="ILog.FatalFormat(string, object, object, object)"/>
        /// </summary>
        public void FatalFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsFatalEnabled)
            {
                write(LogLevel.Fatal, string.Format(null, format, arg0, arg1, arg2), null);
            }
        }

        /// <summary>
        /// Implements fatal message formatting.
        /// <seealso cref="ILog.FatalFormat(string, object, object)"/>
        /// </summary>
        public void FatalFormat(string format, object arg0, object arg1)
        {
            if (IsFatalEnabled)
            {
                write(LogLevel.Fatal, string.Format(null, format, arg0, arg1), null);
            }
        }

        /// <summary>
        /// Implements fatal message formatting.
        /// <seealso cref="ILog.FatalFormat(string, object)"/>
        /// </summary>
        public void FatalFormat(string format, object arg0)
        {
            if (IsFatalEnabled)
            {
                write(LogLevel.Fatal, string.Format(null, format, arg0), null);
            }
        }
    }
}
