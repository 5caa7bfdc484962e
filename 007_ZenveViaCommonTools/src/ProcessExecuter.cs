namespace ZenveVia.Common.Tools
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading;
    using ZenveVia.Common.Tools.Logging;

    /// <summary>
    /// Runs a program with no window and collects its stdout, with a timeout.
    /// </summary>
    public class ProcessExecuter
    {
        private readonly ICustomLogger logger;

        public ProcessExecuter(ICustomLogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Never throws: any exception gives false and an empty output.
        /// </summary>
        public bool SafeExecuteHiddenApp(TimeSpan timeout, string filePath, string arguments, string workingDirectory, out string output)
        {
            try
            {
                return this.ExecuteHiddenApp(timeout, filePath, arguments, workingDirectory, out output);
            }
            catch (Exception e)
            {
                output = string.Empty;
                this.logger.Error(e, $"Error running {filePath} {arguments}");
                return false;
            }
        }

        /// <summary>
        /// Returns true only if the process exits and both streams report their end within the
        /// timeout; otherwise the process is killed and output is empty.
        /// </summary>
        public bool ExecuteHiddenApp(TimeSpan timeout, string filePath, string arguments, string workingDirectory, out string output)
        {
            using (var outputWaitHandle = new AutoResetEvent(false))
            using (var errorWaitHandle = new AutoResetEvent(false))
            using (var process = CreateHiddenProcess(filePath, arguments, workingDirectory))
            {
                // Redirection has to be set before Start, or the Begin...ReadLine calls fail.
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;

                var outputBuilder = new StringBuilder();

                process.OutputDataReceived += (sender, args) =>
                {
                    try
                    {
                        // A null line marks the end of the stream; it signals that all output has
                        // been read.
                        if (args.Data == null)
                        {
                            outputWaitHandle.Set();
                        }
                        else
                        {
                            outputBuilder.AppendLine(args.Data);
                        }
                    }
                    catch (Exception e)
                    {
                        this.logger.Error(e, "Output string received.");
                    }
                };

                process.ErrorDataReceived += (sender, args) =>
                {
                    try
                    {
                        if (args.Data == null)
                        {
                            errorWaitHandle.Set();
                        }
                        else
                        {
                            // Stderr lines are logged rather than added to the returned output.
                            this.logger.Information($"{Path.GetFileName(filePath)} (error): {args.Data}");
                        }
                    }
                    catch (Exception e)
                    {
                        this.logger.Error(e, "Error string received.");
                    }
                };

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Each wait gets the full timeout, so the total can reach three times the timeout.
                if (process.WaitForExit((int)timeout.TotalMilliseconds) && outputWaitHandle.WaitOne(timeout) && errorWaitHandle.WaitOne(timeout))
                {
                    output = outputBuilder.ToString();
                    return true;
                }

                // Kills only the direct process, not its children.
                process.Kill();
                output = string.Empty;
                return false;
            }
        }

        private static Process CreateHiddenProcess(string filePath, string arguments, string workingDirectory)
        {
            return new Process
            {
                StartInfo =
                {
                    FileName = filePath,
                    Arguments = arguments,
                    WorkingDirectory = workingDirectory,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    ErrorDialog = false,
                    CreateNoWindow = true
                }
            };
        }
    }
}
