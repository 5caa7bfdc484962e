using System;
using System.IO;

namespace Autodesk.Dorvanex
{
    /// <summary>
    /// Helper methods for producing exception objects.
    /// </summary>
    public static class Exceptions
    {
        /// <summary>
        /// Creates a new ArgumentException.
        /// </summary>
        /// <param name="paramName">Name of the parameter causing the exception.</param>
        /// <returns>Exception to the caller.</returns>
        public static Exception Argument(string paramName)
        {
            // The single string argument becomes the exception message, not its ParamName, so the
            // parameter name shows only in the message text.
            return new ArgumentException(paramName);
        }

        /// <summary>
        /// Creates a new ArgumentNullException.
        /// </summary>
        /// <param name="paramName">Name of the parameter causing the exception.</param>
        /// <returns>Exception to the caller.</returns>
        public static Exception ArgumentNull(string paramName)
        {
            return new ArgumentNullException(paramName);
        }

        /// <summary>
        /// Creates a new ArgumentOutOfRangeException.
        /// </summary>
        /// <param name="paramName">Name of the parameter causing the exception.</param>
        /// <returns>Exception to the caller.</returns>
        public static Exception ArgumentOutOfRange(string paramName)
        {
            return new ArgumentOutOfRangeException(paramName);
        }

        /// <summary>
        /// Creates a new InvalidOperationException.
        /// </summary>
        /// <param name="message">Exception message to be supplied.</param>
        /// <returns>Exception to the caller.</returns>
        public static Exception InvalidOperation(string message)
        {
            return new InvalidOperationException(message);
        }

        /// <summary>
        /// Creates a new FileNotFoundException.
        /// </summary>
        /// <param name="fileName">Path of the file that caused the exception.</param>
        public static Exception FileNotFound(string fileName)
        {
            // The message is always the fixed text "File missing."; the supplied path is kept in
            // FileName.
            return new FileNotFoundException("File missing.", fileName);
        }
    }
}
