using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ZenveVia.Common.Tools.Logging
{
    /// <summary>
    /// Allocs a console and shares the STDOUT handle with it
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public class NativeConsole : IDisposable
    {
        /// <summary>
        /// Win32 values passed to CreateFile below: read/write access to the console buffer,
        /// sharing with other writers, and failure if the target does not already exist.
        /// </summary>
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const int FILE_SHARE_WRITE = 0x2;
        private const uint OPEN_EXISTING = 3;

        /// <summary>
        /// -11 selects standard output in SetStdHandle.
        /// </summary>
        private const int STD_OUTPUT_HANDLE = -11;

        private bool disposed;

        /// <summary>
        /// Allocates a new console for the calling process.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AllocConsole();

        /// <summary>
        /// Frees the console.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeConsole();

        /// <summary>
        /// Attaches the process to console.
        /// </summary>
        /// <param name="dwProcessId">Identifier of the dw process.</param>
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool AttachConsole(int dwProcessId);

        /// <summary>
        /// [32-bit] Retrieves a handle to the specified standard device (standard input, standard output, or standard error).
        /// </summary>
        /// <param name="nStdHandle">The handle.</param>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GetStdHandle(uint nStdHandle);

        /// <summary>
        /// [32-bit] Sets the handle.
        /// </summary>
        /// <param name="nStdHandle">The handle.</param>
        /// <param name="handle">The handle.</param>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern void SetStdHandle(int nStdHandle, IntPtr handle);

        /// <summary>
        /// Creates the file.
        /// </summary>
        /// <param name="lpFileName">Name of the lp file.</param>
        /// <param name="dwDesiredAccess">The dw desired access.</param>
        /// <param name="dwShareMode">The dw share mode.</param>
        /// <param name="lpSecurityAttributes">The lp security attributes.</param>
        /// <param name="dwCreationDisposition">The dw creation disposition.</param>
        /// <param name="dwFlagsAndAttributes">The dw flags and attributes.</param>
        /// <param name="hTemplateFile">The h template file.</param>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFile(
            [MarshalAs(UnmanagedType.LPTStr)] string lpFileName,
            [MarshalAs(UnmanagedType.U4)] uint dwDesiredAccess,
            [MarshalAs(UnmanagedType.U4)] uint dwShareMode,
            IntPtr lpSecurityAttributes,
            [MarshalAs(UnmanagedType.U4)] uint dwCreationDisposition,
            [MarshalAs(UnmanagedType.U4)] uint dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeConsole"/> class.
        /// </summary>
        public NativeConsole()
        {
            // AllocConsole fails if the process already has a console; the return value is
            // ignored, so construction goes on with whichever console the process ends up attached
            // to.
            AllocConsole();

            // When output is redirected, Console.Out does not point at the new console. Opening
            // "CONOUT$" gets the console's screen buffer, which then becomes the process standard
            // output.
            if (Console.IsOutputRedirected)
            {
                IntPtr stdOut = CreateFile("CONOUT$", GENERIC_READ | GENERIC_WRITE, FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);

                SetStdHandle(STD_OUTPUT_HANDLE, stdOut);

                // OpenStandardOutput reads the handle set just above, so SetStdHandle must run
                // first. AutoFlush makes each write appear at once.
                var StandardOutput = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };

                Console.SetOut(StandardOutput);
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose can run twice, once explicitly and once from the finalizer, because the
            // finalizer is not suppressed. The flag makes the second call a no-op.
            if (disposed)
                return;

            FreeConsole();

            disposed = true;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="NativeConsole"/> class.
        /// </summary>
        ~NativeConsole()
        {
            Dispose();
        }
        #endregion
    }
}
