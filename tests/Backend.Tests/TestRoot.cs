using System;
using System.IO;

namespace Backend.Tests
{
    public static class TestRoot
    {
        /// <summary>
        /// The repository's root folder, the one holding Backend.sln.
        /// </summary>
        public static string Repository { get; } = Find();

        private static string Find()
        {
            var dir = AppContext.BaseDirectory;
            // Walks up from the build output. Without Backend.sln above it, GetDirectoryName
            // returns null at the root, and Path.Combine then throws.
            while (!File.Exists(Path.Combine(dir, "Backend.sln")))
            {
                // BaseDirectory ends with a separator. Example: GetDirectoryName("/r/bin/") gives
                // "/r/bin", so without the trim the first step would not move up.
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }
    }
}
