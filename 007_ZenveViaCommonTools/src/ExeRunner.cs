/*
 * Launches an executable hidden through ProcessUtils, after quoting and joining its arguments into
 * one command line. Run waits up to the timeout and returns the captured output lines. They come
 * back as success or as failure, depending on whether the process completed correctly. Start
 * returns the launched Process, and any exception becomes a failed Result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using CSharpFunctionalExtensions;

namespace ZenveVia.Common.Tools
{
    public class ExeRunner : IExeRunner
    {
        public Result<List<ProcessUtils.OutputEntry>, List<ProcessUtils.OutputEntry>> Run(string exePath,
            IEnumerable<string> parameters,
            TimeSpan timeout)
        {
            // Parameters holding spaces or quotes are quoted, so each reaches the program whole.
            var concatinatedRunParameters = JoinArguments(parameters);
            var result = ProcessUtils.ExecuteHiddenApp(timeout, exePath, concatinatedRunParameters, false, null);

            if (result.IsCompletedCorrectly)
                return Result.Success<List<ProcessUtils.OutputEntry>, List<ProcessUtils.OutputEntry>>(result.Lines);
            else
                return Result.Failure<List<ProcessUtils.OutputEntry>, List<ProcessUtils.OutputEntry>>(result.Lines);
        }

        public Result<Process> Start(string exePath, IEnumerable<string> parameters)
        {
            return Result.Try(() =>
            {
                var concatenatedRunParameters = JoinArguments(parameters);
                return ProcessUtils.StartHiddenApp(exePath, concatenatedRunParameters , null);
            });
        }

        /// <summary>
        /// Plain arguments pass unchanged. An argument that is empty or holds a space, tab or quote
        /// is wrapped in quotes. Inside it, backslashes before a quote are doubled and the quote
        /// escaped, and trailing backslashes are doubled, so C:\My Dir\ becomes "C:\My Dir\\".
        /// </summary>
        private static string JoinArguments(IEnumerable<string> parameters) =>
            string.Join(" ", parameters.Select(p => p.Length > 0 && p.IndexOfAny(new[] { ' ', '\t', '"' }) < 0
                ? p
                : "\"" + Regex.Replace(Regex.Replace(p, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\""));
    }
}
