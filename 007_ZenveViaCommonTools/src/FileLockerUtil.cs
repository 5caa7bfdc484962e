using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ZenveVia.Common.Tools
{
    public static class FileLockerUtil
    {
        /// <summary>
        /// readlink writes no terminating zero; it returns the length of the link text, or -1 on
        /// failure.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>
        /// The processes that hold the file open, found through each process's open files
        /// (/proc/&lt;pid&gt;/fd). Null, with the reason, when that cannot be told on this system.
        /// </summary>
        public static List<Process> WhoIsLockingSafe(string path, out Exception exception)
        {
            exception = null;
            try
            {
                if (!Directory.Exists("/proc"))
                {
                    throw new PlatformNotSupportedException("The open files of processes cannot be read on this system.");
                }
                // Descriptor links in /proc hold absolute paths, so the path is made full before
                // comparing.
                var target = Path.GetFullPath(path);
                var holders = new List<Process>();
                // One buffer serves all descriptors; a target longer than 4096 bytes is cut short
                // and cannot match.
                var buffer = new byte[4096];
                foreach (var processFolder in Directory.GetDirectories("/proc"))
                {
                    // Skips entries of /proc that are not process ids.
                    if (!int.TryParse(Path.GetFileName(processFolder), out var pid))
                    {
                        continue;
                    }
                    string[] descriptors;
                    try
                    {
                        // A process whose descriptors cannot be listed, such as one that has
                        // exited or belongs to another user, is skipped.
                        descriptors = Directory.GetFiles(Path.Combine(processFolder, "fd"));
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    foreach (var descriptor in descriptors)
                    {
                        var length = readlink(descriptor, buffer, buffer.Length);
                        if (length > 0 && Encoding.UTF8.GetString(buffer, 0, length) == target)
                        {
                            try
                            {
                                // The process may have exited since its folder was listed;
                                // GetProcessById then throws ArgumentException and the process is
                                // left out.
                                holders.Add(Process.GetProcessById(pid));
                            }
                            catch (ArgumentException)
                            {
                            }
                            // Each process is listed once, however many descriptors it holds on
                            // the file.
                            break;
                        }
                    }
                }
                return holders;
            }
            catch (Exception e)
            {
                // Any other failure, such as a missing /proc, comes back as the exception with
                // null instead of being thrown.
                exception = e;
                return null;
            }
        }
    }
}
