using System.Collections.Generic;
using System.Diagnostics;
using CSharpFunctionalExtensions;
using static ZenveVia.Common.Tools.ProcessUtils;

namespace ZenveVia.Common.Tools
{
    /// <summary>
    /// Service to run exe files.
    /// </summary>
    public interface IExeRunner
    {
        /// <summary>
        /// Runs the specified executable.
        /// </summary>
        /// <param name="exePath">The exe path.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="timeout">The timeout.</param>
        Result<List<OutputEntry>, List<OutputEntry>> Run(string exePath, IEnumerable<string> parameters, System.TimeSpan timeout);

        /// <summary>
        /// Runs the specified executable.
        /// </summary>
        /// <param name="exePath">The exe path.</param>
        /// <param name="parameters">The parameters.</param>
        Result<Process> Start(string exePath, IEnumerable<string> parameters);
    }
}
