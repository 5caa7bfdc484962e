using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CSharpFunctionalExtensions;

namespace ZenveVia.Common.Tools
{
    public class ExeRunner : IExeRunner
    {
        public Result<List<ProcessUtils.OutputEntry>, List<ProcessUtils.OutputEntry>> Run(string exePath,
            IEnumerable<string> parameters,
            TimeSpan timeout)
        {
            // Parameters are joined with spaces and not quoted, so an argument holding spaces
            // splits into several.
            var concatinatedRunParameters = string.Join(" ", parameters);
            var result = ProcessUtils.ExecuteHiddenApp(timeout, exePath, concatinatedRunParameters, false, null);

            // Both success and failure carry the captured output lines.
            if (result.IsCompletedCorrectly)
                return Result.Success<List<ProcessUtils.OutputEntry>, List<ProcessUtils.OutputEntry>>(result.Lines);
            else
                return Result.Failure<List<ProcessUtils.OutputEntry>, List<ProcessUtils.OutputEntry>>(result.Lines);
        }

        public Result<Process> Start(string exePath, IEnumerable<string> parameters)
        {
            // Failure to start becomes a failed Result. The caller owns the returned Process.
            return Result.Try(() =>
            {
                var concatenatedRunParameters = string.Join(" ", parameters);
                return ProcessUtils.StartHiddenApp(exePath, concatenatedRunParameters , null);
            });
        }
    }
}
