namespace ZenveVia.Common.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Threading;
    using Serilog;

    public static class ProcessUtils
    {
        /// <summary>
        /// The caller owns the returned Process and must dispose it.
        /// </summary>
        public static Process StartHiddenApp(string filePath, string arguments = null, string workingDirectory = null)
        {
            var process = CreateHiddenProcess(filePath, arguments, workingDirectory);
            process.Start();
            return process;
        }

        public static Process StartHiddenApp(string filePath, string arguments, string workingDirectory, Action<string> outputAction, Action<string> errorAction)
        {
            var process = CreateHiddenProcess(filePath, arguments, workingDirectory);
            // Stdin is redirected but never written here; the child sees a pipe instead of a
            // console.
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;

            process.OutputDataReceived += (sender, args) =>
            {
                try
                {
                    if (args.Data != null)
                    {
                        outputAction(args.Data);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Output string received.");
                }
            };

            process.ErrorDataReceived += (sender, args) =>
            {
                try
                {
                    if (args.Data != null)
                    {
                        errorAction(args.Data);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error string received.");
                }
            };

            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            return process;
        }

        public static ProcessResult ExecuteHiddenApp(TimeSpan timeout, string filePath, string arguments, bool includeErrorToOutput = false, Dictionary<string, string> envVariables = null)
        {
            return ExecuteHiddenApp(timeout, filePath, arguments, null, includeErrorToOutput, envVariables);
        }

        /// <summary>
        /// Collects stdout lines, and stderr lines when includeErrorToOutput is set, into
        /// ProcessResult.Lines.
        /// </summary>
        public static ProcessResult ExecuteHiddenApp(TimeSpan timeout, string filePath, string arguments, string workingDirectory, bool includeErrorToOutput = false, Dictionary<string, string> envVariables = null)
        {
            var output = new List<OutputEntry>();
            var result = ExecuteHiddenApp(
                timeout,
                filePath,
                arguments,
                workingDirectory,
                s =>
                    {
                        lock (output) output.Add(new OutputEntry { Kind = OutputEntry.KindEntry.Output, Text = s });
                    },
                s =>
                    {
                        if (includeErrorToOutput)
                        {
                            lock (output) output.Add(new OutputEntry { Kind = OutputEntry.KindEntry.Error, Text = s });
                        }
                    },
                envVariables);

            // Captured lines go first, then any failure entry from the inner call.
            output.AddRange(result.Lines);
            result.Lines = output;
            return result;
        }

        public static ProcessResult ExecuteHiddenApp(TimeSpan timeout, string filePath, string arguments, Action<string> outputAction, Action<string> errorAction, Dictionary<string, string> envVariables = null)
        {
            return ExecuteHiddenApp(timeout, filePath, arguments, null, outputAction, errorAction, envVariables);
        }

        /// <summary>
        /// Never throws: failures and timeouts become a failed ProcessResult. ExitCode stays -1
        /// unless the process exits in time.
        /// </summary>
        public static ProcessResult ExecuteHiddenApp(TimeSpan timeout, string filePath, string arguments, string workingDirectory, Action<string> outputAction, Action<string> errorAction, Dictionary<string, string> envVariables = null)
        {
            // Declared outside the try so finally can dispose whatever was created before an
            // exception.
            AutoResetEvent outputWaitHandle = null;
            AutoResetEvent errorWaitHandle = null;
            Process process = null;
            try
            {
                outputWaitHandle = new AutoResetEvent(false);
                errorWaitHandle = new AutoResetEvent(false);

                process = CreateHiddenProcess(filePath, arguments, workingDirectory, envVariables);
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;

                process.OutputDataReceived += (sender, args) =>
                {
                    try
                    {
                        if (args.Data == null)
                        {
                            Log.Debug("Received the last message in stdout");
                            outputWaitHandle.Set();
                        }
                        else
                        {
                            outputAction?.Invoke(args.Data);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Output string received.");
                    }
                };

                process.ErrorDataReceived += (sender, args) =>
                {
                    try
                    {
                        if (args.Data == null)
                        {
                            Log.Debug("Received the last message in stderr");
                            // ReSharper disable AccessToDisposedClosure
                            errorWaitHandle.Set();
                        }
                        else
                        {
                            errorAction?.Invoke(args.Data);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error string received.");
                    }
                };

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // A timeout in milliseconds above int.MaxValue overflows the cast.
                if (process.WaitForExit((int)timeout.TotalMilliseconds))
                {
                    // WaitForExit(int) can return before the async readers finish, so the
                    // end-of-stream signals are awaited to get all output before returning.
                    WaitByTimeout(outputWaitHandle, errorWaitHandle);
                    return new ProcessResult { IsCompletedCorrectly = true, ExitCode = process.ExitCode };
                }

                // Kills the whole child tree, so grandchildren holding the pipes also close and
                // the readers can finish.
                process.KillProcessTree();
                WaitByTimeout(outputWaitHandle, errorWaitHandle);
                return ProcessResult.CreateFailed($"Timed out ({timeout}).");
            }
            catch (Exception e)
            {
                Log.Error(e, $"Error of executing '{filePath} {arguments}'");
                return ProcessResult.CreateFailed($"Error of executing '{filePath} {arguments}': {e.Message}");
            }
            finally
            {
                outputWaitHandle?.Dispose();
                errorWaitHandle?.Dispose();
                process?.Dispose();
            }
        }

        public static void KillProcessTree(this Process process)
        {
            KillProcessTreeInternal(process.Id, process);
        }

        public static void KillProcessTree(int pid)
        {
            KillProcessTreeInternal(pid, null);
        }

        /// <summary>
        /// Kills children depth-first before the parent. A pid of 0 is ignored.
        /// </summary>
        private static void KillProcessTreeInternal(int pid, Process process)
        {
            if (pid == 0)
            {
                return;
            }

            try
            {
                // Children are found by WMI parent pid; a reused pid can match processes that are
                // not true descendants.
                using (var searcher = new System.Management.ManagementObjectSearcher("Select * From Win32_Process Where ParentProcessID=" + pid))
                using (var found = searcher.Get())
                foreach (var o in found)
                {
                    var childProcess = (System.Management.ManagementObject)o;
                    KillProcessTreeInternal(Convert.ToInt32(childProcess["ProcessID"]), null);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, $"Error killing children processes for {pid}");
            }

            try
            {
                if (process == null)
                {
                    process = Process.GetProcessById(pid);
                }

                if (!process.HasExited)
                {
                    process.Kill();
                }
                else
                {
                    Log.Debug($"The process {pid} has been exited");
                }
            }
            catch (ArgumentException e)
            {
                Log.Warning(e, $"Probably the process {pid} has been exited");
            }
            catch (Exception e)
            {
                Log.Error(e, $"Error killing process {pid}");
            }
        }

        [DataContract]
        public class ProcessResult
        {
            /// <summary>
            /// Marks the result failed and stores the message as an Exception entry.
            /// </summary>
            public static ProcessResult CreateFailed(string errorMessage)
            {
                return new ProcessResult
                {
                    IsCompletedCorrectly = false,
                    Lines = { new OutputEntry { Kind = OutputEntry.KindEntry.Exception, Text = errorMessage } }
                };
            }

            [DataMember]
            public bool IsCompletedCorrectly { get; set; }

            /// <summary>
            /// -1 means no exit code was read.
            /// </summary>
            [DataMember]
            public int ExitCode { get; set; } = -1;

            [DataMember]
            public List<OutputEntry> Lines { get; set; } = new List<OutputEntry>();

            public override string ToString()
            {
                var builder = new StringBuilder();
                builder.AppendLine(
                    this.IsCompletedCorrectly
                        ? $"The process is completed correctly with exit code ({this.ExitCode})."
                        : "The process is completed incorrectly.");
                if (this.Lines != null)
                {
                    foreach (var entry in this.Lines)
                    {
                        if (entry != null)
                        {
                            builder.AppendLine(entry.Text);
                        }
                    }
                }

                return builder.ToString();
            }

            public string ToAllOutput()
            {
                if (this.Lines == null || this.Lines.Count == 0)
                {
                    return string.Empty;
                }

                var builder = new StringBuilder();
                foreach (var entry in this.Lines)
                {
                    if (entry != null)
                    {
                        builder.AppendLine(entry.Text);
                    }
                }

                return builder.ToString();
            }

            public string ToAllOutputWithPrefix()
            {
                if (this.Lines == null || this.Lines.Count == 0)
                {
                    return string.Empty;
                }

                var builder = new StringBuilder();
                foreach (var entry in this.Lines)
                {
                    if (entry != null)
                    {
                        // Error and Exception entries get an "error> " prefix; plain output is
                        // left as is.
                        builder.AppendLine(entry.Kind == OutputEntry.KindEntry.Error || entry.Kind == OutputEntry.KindEntry.Exception ? $"error> {entry.Text}" : entry.Text);
                    }
                }

                return builder.ToString();
            }
        }

        [DataContract]
        public class OutputEntry
        {
            [DataMember]
            public KindEntry Kind { get; set; }

            [DataMember]
            public string Text { get; set; }

            public override string ToString()
            {
                return this.Text;
            }

            [DataContract]
            public enum KindEntry
            {
                [EnumMember]
                Output = 1,
                
                [EnumMember]
                Error = 2,

                [EnumMember]
                Exception = 3,
            }
        }

        /// <summary>
        /// Falls back to the temp folder when no directory can be taken from filePath, e.g. a bare
        /// "tool.exe" gives an empty directory.
        /// </summary>
        private static string GetWorkingDirectory(string filePath)
        {
            try
            {
                var directoryName = Path.GetDirectoryName(filePath);
                if (string.IsNullOrEmpty(directoryName))
                {
                    directoryName = Path.GetTempPath();
                    Log.Error($"Error (NRE) getting working directory from '{filePath}', temp directory is used: {directoryName}");
                }

                return directoryName;
            }
            catch (Exception e)
            {
                var tempPath = Path.GetTempPath();
                Log.Error(e, $"Error getting working directory from '{filePath}', temp directory is used: {tempPath}");
                return tempPath;
            }
        }

        private static Process CreateHiddenProcess(string filePath, string arguments, string workingDirectory, Dictionary<string, string> envVariables = null)
        {
            var process = new Process
            {
                StartInfo =
                {
                    FileName = filePath,
                    Arguments = arguments,
                    WorkingDirectory = workingDirectory ?? GetWorkingDirectory(filePath),
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    ErrorDialog = false,
                    CreateNoWindow = true
                }
            };

            if (envVariables != null)
            {
                foreach (var kvp in envVariables)
                {
                    // Environment variables apply only because UseShellExecute is false.
                    process.StartInfo.EnvironmentVariables[kvp.Key] = kvp.Value;
                }
            }

            return process;
        }

        /// <summary>
        /// Waits up to 30 seconds per stream for its end; on a timeout it logs and goes on, so
        /// output may be incomplete.
        /// </summary>
        private static void WaitByTimeout(AutoResetEvent outputWaitHandle, AutoResetEvent errorWaitHandle)
        {
            var timeout = TimeSpan.FromSeconds(30);
            var outputMsg = outputWaitHandle.WaitOne(timeout);
            var errorMsg = errorWaitHandle.WaitOne(timeout);
            if (!outputMsg || !errorMsg)
            {
                Log.Error($"Timeout waiting stdout/stderr (stdout: {outputMsg}, stderr: {errorMsg})");
            }
        }
    }
}
