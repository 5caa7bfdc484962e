using System;

namespace ZenveVia.Common.Tools
{
    /// <summary>
    /// A logger of information and errors.
    /// </summary>
    public interface ICustomLogger
    {
        void Information(string message);

        void Error(string message);

        void Error(Exception exception, string message);
    }
}
