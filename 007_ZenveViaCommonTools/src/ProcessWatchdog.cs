namespace ZenveVia.Common.Tools
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Serilog;

    /// <summary>
    /// Keeps one program running in the user's session, restarting it when it is gone and trimming
    /// extra copies.
    /// </summary>
    public class ProcessWatchdog
    {
        private readonly string processPath;
        private readonly Mode mode;
        private readonly bool tryConsoleSession;
        private readonly Action<Process> shutdown;
        private readonly string processName;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly Task monitoringTask;
        private int winlogonProcessId;
        private bool endingSession;

        public ProcessWatchdog(string processPath, Mode mode, bool tryConsoleSession, Action<Process> shutdown, bool isSingleProcessOnly = true)
        {
            this.processPath = processPath;
            this.mode = mode;
            this.tryConsoleSession = tryConsoleSession;
            this.shutdown = shutdown;
            this.IsSingleProcessOnly = isSingleProcessOnly;
            this.processName = Path.GetFileNameWithoutExtension(processPath);
            this.cancellationTokenSource = new CancellationTokenSource();
            // Monitoring starts as soon as the object is built.
            monitoringTask = Task.Run(() => this.Monitoring(this.cancellationTokenSource.Token), this.cancellationTokenSource.Token);
        }

        public bool IsSingleProcessOnly { get; set; }

        public enum Mode
        {
            AsCurrentUser,
            AsWinlogon
        }

        public void Stop()
        {
            this.cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// async void: the caller cannot await it, and its exceptions are not returned to the
        /// caller. Kills every process with the watched name, not only the ones this instance
        /// started.
        /// </summary>
        public async void StopAndKillProcesses()
        {
            this.cancellationTokenSource.Cancel();
            await monitoringTask.ConfigureAwait(false);
            var processes = Process.GetProcessesByName(this.processName);
            KillThemAll(processes);
            Dispose(processes);
        }

        /// <summary>
        /// Pauses restarts while the winlogon process recorded at the last start is still alive.
        /// </summary>
        public void EndSession()
        {
            this.endingSession = true;
        }

        private async Task Monitoring(CancellationToken token)
        {
            try
            {
                while (true)
                {
                    // Checked every half second, so Stop takes effect within about one loop pass.
                    token.ThrowIfCancellationRequested();
                    var processes = Process.GetProcessesByName(this.processName);
                    if (processes.Length < 1)
                    {
                        // The result is ignored; a failed start is retried on the next pass.
                        if (!StartProcess())
                        {
                        }
                    }
                    else if (this.IsSingleProcessOnly && processes.Length > 1)
                    {
                        KillThemAll(processes);
                        // Gives the killed processes a moment to leave before a fresh one is
                        // started.
                        await Task.Delay(TimeSpan.FromSeconds(1), token).ConfigureAwait(false);
                        StartProcess();
                    }

                    Dispose(processes);
                    await Task.Delay(500, token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                Log.Debug("The process watchdog was cancelled.");
            }
            catch (Exception e)
            {
                Log.Error(e, "Fatal error in the process watchdog.");
            }
        }

        private bool StartProcess()
        {
            try
            {
                if (this.endingSession)
                {
                    // Restarts stay blocked while the same winlogon instance still exists; once it
                    // is gone, the session is treated as ended and the flag is cleared.
                    var winlogons = Process.GetProcessesByName("winlogon");
                    var sessionRunning = winlogons.Any(process => process.Id == this.winlogonProcessId);
                    Array.ForEach(winlogons, process => process.Dispose());
                    if (sessionRunning)
                    {
                        Log.Debug("Skip starting the process because the current session are ending");
                        return false;
                    }

                    this.endingSession = false;
                }

                Log.Debug($"Starting '{this.processPath}' {this.mode}...");
                switch (this.mode)
                {
                    case Mode.AsCurrentUser:
                        Impersonation.StartProcessAsCurrentUser(this.processPath, "", null, false, "winsta0\\default", false, this.tryConsoleSession);
                        break;
                    case Mode.AsWinlogon:
                        // Records the winlogon pid that EndSession checks against.
                        Impersonation.StartProcessAsWinlogon(this.processPath, out this.winlogonProcessId, "", null, false, "winsta0\\default", false, this.tryConsoleSession);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                Log.Information($"Started '{this.processPath}' successfully.");
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, $"Failed to start '{this.processPath}'.");
                return false;
            }
        }

        /// <summary>
        /// Shuts down gracefully first, then kills the tree of any process still running after 60
        /// seconds each.
        /// </summary>
        private void KillThemAll(Process[] processes)
        {
            var processPidsBuilder = new StringBuilder("Watchdog kills processes: ");
            foreach (var process in processes)
            {
                processPidsBuilder.Append($"[{process.Id}] {process.ProcessName};");
            }

            Log.Debug(processPidsBuilder.ToString());

            // All processes get the shutdown action before any wait, so they can exit in parallel.
            foreach (var process in processes)
            {
                if (process != null)
                {
                    try
                    {
                        this.shutdown(process);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, $"Error shutdown [{process.Id}] {process.ProcessName} process in a watchdog.");
                    }
                }
            }

            foreach (var process in processes)
            {
                if (process != null)
                {
                    try
                    {
                        // The waits run in sequence, so n stuck processes can take up to n
                        // minutes.
                        if (!process.WaitForExit(60000))
                        {
                            process.KillProcessTree();
                            Log.Warning($"Kill [{process.Id}] {process.ProcessName} process.");
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error killing processes in a watchdog.");
                    }
                }
            }
        }

        private void Dispose(Process[] processes)
        {
            try
            {
                foreach (var process in processes)
                {
                    process?.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error dispossing process in a watchdog.");
            }
        }
    }
}
