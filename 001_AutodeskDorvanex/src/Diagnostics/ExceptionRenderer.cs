using System;
using System.Text;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    /// Renders an exception for a log: type, message and stack trace of it and each inner exception.
    /// </summary>
    public static class ExceptionRenderer
    {
        public static string DescribeException(Exception exception)
        {
            var text = new StringBuilder();
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current != exception)
                {
                    text.AppendLine("---> Inner exception:");
                }
                text.AppendLine($"{current.GetType().FullName}: {current.Message}");
                if (current.StackTrace != null)
                {
                    text.AppendLine(current.StackTrace);
                }
            }
            return text.ToString().TrimEnd();
        }
    }
}
