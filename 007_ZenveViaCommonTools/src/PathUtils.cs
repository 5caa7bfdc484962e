namespace ZenveVia.Common.Tools
{
    using System;
    using System.IO;
    using System.Reflection;
    using ZenveVia.Common.Tools.Logging;
    using Serilog;

    /// <summary>
    /// Builds paths relative to the running assembly, the shared data folder, or the log folder.
    /// </summary>
    public static class PathUtils
    {
        /// <summary>
        /// Location of the assembly holding this class, which can differ from the entry assembly.
        /// </summary>
        private static readonly string ToolsAssemblyPath = Assembly.GetAssembly(typeof(PathUtils)).Location;

        private static string MainProductName => ProductNameProvider.Instanse.MainName;

        public static string GetApplicationFullPath()
        {
            return Assembly.GetEntryAssembly().Location;
        }

        public static string GetApplicationDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }

        public static string GetApplicationFileName()
        {
            return Path.GetFileName(Assembly.GetEntryAssembly().Location);
        }

        public static string GetApplicationFileNameWithoutExtension()
        {
            return Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
        }

        public static string ToAppPath(this string self)
        {
            try
            {
                // Goes two levels up from this assembly's file: the first GetDirectoryName gives
                // its folder, the second that folder's parent.
                return Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(ToolsAssemblyPath)), self);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Can't build AppPath for appPath: {ToolsAssemblyPath} and self: {self}");
                // Rethrows after logging, so callers still see the failure.
                throw;
            }
        }

        public static string ToAppVersionPath(this string self)
        {
            try
            {
                // One level up: the folder that holds this assembly.
                return Path.Combine(Path.GetDirectoryName(ToolsAssemblyPath), self);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Can't build AppVersionPath for appPath: {ToolsAssemblyPath} and self: {self}");
                throw;
            }
        }

        public static string ToProgramDataPath(this string self)
        {
            try
            {
                // Leading and trailing backslashes are trimmed because Path.Combine discards the
                // earlier parts when the last one is rooted, e.g. "\logs" would otherwise yield
                // "\logs".
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), MainProductName, self.Trim('\\'));
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Can't build ProgramDataPath for appPath: {ToolsAssemblyPath} and self: {self}");
                throw;
            }
        }

        public static string ToLogsPath(this string self)
        {
            try
            {
                // Trimmed for the same reason as ToProgramDataPath, so the path stays under the
                // log directory.
                return Path.Combine(Logger.LogDirectory, self.Trim('\\'));
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Can't build ProgramDataPath for appPath: {ToolsAssemblyPath} and self: {self}");
                throw;
            }
        }
    }
}
