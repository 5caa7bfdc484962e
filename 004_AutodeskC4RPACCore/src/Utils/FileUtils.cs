using System;
using System.IO;
using System.Threading;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.C4R.PAC.Core.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// Deletes the folder and everything in it, trying again while files are locked, and
        /// creates it anew when asked. False when it could not be deleted.
        /// </summary>
        public static bool DumpDirectory(string path, ILog log, int maxTryCount, bool reCreateDir)
        {
            for (var attempt = 1; attempt <= maxTryCount; attempt++)
            {
                try
                {
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                    if (reCreateDir)
                    {
                        Directory.CreateDirectory(path);
                    }
                    return true;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    log?.Warn($"Failed to delete {path} (attempt {attempt} of {maxTryCount}).", e);
                    Thread.Sleep(100);
                }
            }
            return false;
        }
    }
}
