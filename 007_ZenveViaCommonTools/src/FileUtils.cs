/*
 * File and directory helpers for path handling, copying, deletion, and whole-file reads and
 * writes. Deletion goes through retry loops. DeleteFile and DeleteFileSafe call
 * DeleteFileInternal, which clears the file's attributes and retries up to five times, one second
 * apart, naming locking processes through FileLockerUtil. DeleteDirectory repeats
 * DeleteDirectoryInternal, which removes files and then subdirectories before the directory
 * itself. The write helpers first create every missing parent directory, then overwrite the target
 * through an exclusive stream. The read helpers open with ReadWrite sharing, so a file that
 * another process is writing can still be read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZenveVia.Common.Tools
{
    public static class FileUtils
	{
		public static void RemoveReadOnlyAttribute(string file)
		{
			var attributes = File.GetAttributes(file);
			if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{
				attributes &= ~FileAttributes.ReadOnly;
				File.SetAttributes(file, attributes);
			}
		}

		/// <summary>
		/// A rooted path counts as full unless it starts with two backslashes. So C:\f.txt and
		/// \f.txt return true, but a UNC path such as \\server\share\f.txt returns false.
		/// </summary>
		public static bool IsFullFilePath(string relativePathParsed)
		{
			return Path.IsPathRooted(relativePathParsed) && !relativePathParsed.StartsWith("\\\\");
		}

		public static bool FileIsInSubdirectory(string fileName, string containingDirectory)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return false;
			}

			var dir = Path.GetDirectoryName(fileName);

			if (dir != null)
			{
				// Both sides get a trailing separator, so C:\Data\x.txt is not treated as inside
				// C:\Dat. A file directly in the directory also counts, and case is ignored.
				// containingDirectory must be given without a trailing separator.
				return (dir + Path.DirectorySeparatorChar).StartsWith(containingDirectory + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
			}
			
			return false;
		}

		public static string GetRelativePath(string directory, string file)
		{
			// A relative file path is returned unchanged. The directory gets a trailing separator
			// so that the Uri treats it as a folder. For C:\A and C:\A\B\c d.txt, the relative Uri
			// B/c%20d.txt becomes B\c d.txt after the separators are swapped and the escapes
			// decoded.
			if (!Path.IsPathRooted(file))
				return file;

			var fileAbsPath = new Uri(file);

			if (!directory.EndsWith(Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture)))
				directory += Path.DirectorySeparatorChar;
			var directoryAbsPath = new Uri(Path.GetFullPath(directory));

			return Uri.UnescapeDataString(directoryAbsPath.MakeRelativeUri(fileAbsPath).ToString().Replace('/', Path.DirectorySeparatorChar));
		}

		public static string GetAbsolutePath(string directory, string file)
		{
			// Relative paths are resolved against directory. Both branches go through
			// Path.GetFullPath, so segments such as .. are collapsed.
			if (!Path.IsPathRooted(file))
				return Path.GetFullPath(Path.Combine(directory, file));

			return Path.GetFullPath(file);
		}

		/// <summary>
		/// Copies the files of sourceDirName into destDirName, creating the destination when
		/// needed, and recurses into subdirectories when copySubDirs is true.
		/// </summary>
		public static void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs)
		{
			var dir = new DirectoryInfo(sourceDirName);

			if (!dir.Exists)
			{
				throw new DirectoryNotFoundException(
					"Source directory does not exist or could not be found: "
					+ sourceDirName);
			}

			if (!Directory.Exists(destDirName))
				Directory.CreateDirectory(destDirName);

			// Get the files in the directory and copy them to the new location.
			var files = dir.GetFiles();
			foreach (var file in files)
			{
				var destPath = Path.Combine(destDirName, file.Name);
				// Overwrite is false, so a same-named file already at the destination throws and
				// stops the copy partway through.
				file.CopyTo(destPath, false);
			}

			// If copying subdirectories, copy them and their contents to new location.
			if (copySubDirs)
			{
				var dirs = dir.GetDirectories();
				foreach (var subdir in dirs)
				{
					var destPath = Path.Combine(destDirName, subdir.Name);
					CopyDirectory(subdir.FullName, destPath, true);
				}
			}
		}

		public static void DeleteDirectoryIfExist(string directoryPath)
		{
			if (Directory.Exists(directoryPath))
				DeleteDirectory(directoryPath);
		}

        public static void CleanupDirectoryIfExist(string directoryPath)
        {
            // Only an existing directory is emptied and recreated; a missing directory stays
            // missing.
            if (Directory.Exists(directoryPath))
            {
                DeleteDirectory(directoryPath);
                CreateDirectoryIfNotExist(directoryPath);
            }
        }

        public static void CreateDirectoryIfNotExist(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
		}

        /// <summary>
        /// Multiple attempts to delete directory to fifht this problem
        /// https://github.com/dotnet/corefx/issues/3216
        /// Exception -> Failed to delete the contents of '...': 
        /// 'The process cannot access the file ... because it is being used by another process."
        /// </summary>
        /// <param name="directoryPath"></param>
        public static void DeleteDirectory(string directoryPath)
        {
            // Makes up to ten attempts, 50 ms apart, swallowing IOException and
            // UnauthorizedAccessException; a success returns at once. Errors from inner entries
            // arrive wrapped in IOException, so they are retried as well. After the tenth failure,
            // one more unguarded call lets the last error propagate. Each attempt also retries its
            // files, so the whole call can take many seconds.
            var attempts = 0;
            const int maximumNumberOfAttempts = 10;
            do
            {
                try
                {
                    DeleteDirectoryInternal(directoryPath);
                }
                catch (IOException) //Directory is not empty
                {
                    Thread.Sleep(50);
                    attempts++;
                    continue;
                }
                catch (UnauthorizedAccessException) //Directory or the file has a read on;y attribute or access to file-system permissions are denided
                {
                    Thread.Sleep(50);
                    attempts++;
                    continue;
                }

                return;

            } while (attempts < maximumNumberOfAttempts);

            //Running for the last time to throw exception if something is wrong
            DeleteDirectoryInternal(directoryPath);
        }

        /// <summary>
        /// https://github.com/dotnet/corefx/issues/3216
        /// </summary>
        /// <param name="filePath"></param>
        public static void DeleteFileIfExist(string filePath)
        {
            if (File.Exists(filePath))
                DeleteFile(filePath);
        }

        public static bool DeleteFileIfExistSafe(string filePath, out string message)
        {
            if (File.Exists(filePath))
                return DeleteFileSafe(filePath, out message);

            message = $"The '{filePath}' file does not exist";
            return true;
        }

        public static void DeleteFile(string filePath)
        {
            // On failure, throws the last error captured by DeleteFileInternal. That may be a new
            // Exception naming the locking processes rather than the original IOException.
            if (DeleteFileInternal(filePath, out var ex))
                return;

            if (ex != null)
                throw ex;

            throw new Exception($"Unknown exception of deleting '{filePath}' file");
        }

        public static bool DeleteFileSafe(string filePath, out string message)
        {
            // Performs the same deletion as DeleteFile, but reports failure through the return
            // value and message instead of throwing.
            if (DeleteFileInternal(filePath, out var ex))
            {
                message = null;
                return true;
            }

            message = ex?.Message ?? "Unknown exception";
            return false;
        }

        public static void MoveFile(string sourceFileName, string destFileName)
        {
            // The destination is removed first, with DeleteFile's retries, because File.Move with
            // two arguments throws when the target already exists.
            DeleteFileIfExist(destFileName);
            File.Move(sourceFileName, destFileName);
        }

        public static bool PathStringsEqual(string path1, string path2)
        {
            return string.Equals(path1, path2, StringComparison.OrdinalIgnoreCase);
        }

        public static string ReadAllText(string path)
        {
            // FileShare.ReadWrite lets the read succeed while another process holds the file open
            // for writing. StreamReader detects the encoding from a byte order mark and otherwise
            // reads UTF-8.
            using (var stream = new FileStream(path,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public static void WriteAllText(string path, string content)
        {
            CreateDirectoriesAlongFilePath(path);
            // FileMode.Create truncates an existing file, and FileShare.None blocks other openers
            // until the write ends. StreamWriter writes UTF-8 without a byte order mark.
            using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            using (var fileWriter = new StreamWriter(fileStream))
                fileWriter.Write(content);
        }

        public static async Task WriteAllTextAsync(string path, string content)
        {
            CreateDirectoriesAlongFilePath(path);
            using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            using (var fileWriter = new StreamWriter(fileStream))
                await fileWriter.WriteAsync(content);
        }

        public static async Task WriteAllBytesAsync(string path, byte[] bytes)
        {
            CreateDirectoriesAlongFilePath(path);
            using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                await fileStream.WriteAsync(bytes, 0, bytes.Length);
        }

        public static void WriteAllBytes(string path, byte[] bytes)
        {
            CreateDirectoriesAlongFilePath(path);
            using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                fileStream.Write(bytes, 0, bytes.Length);
        }

        public static void WriteStream(string path, Stream inputStream)
        {
            CreateDirectoriesAlongFilePath(path);
            // Copies from inputStream's current position to its end. The input stream is left open
            // here.
            using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                inputStream.CopyTo(fileStream);
        }

        public static byte[] ReadAllBytes(string path)
        {
            using (var stream = new FileStream(path,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite))
            {
                // The length is read once when the file opens, so bytes appended afterwards are
                // not read.
                var buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }

        public static long GetAvailableFreeSpace(string path)
        {
            // A path without a root, such as data\f.txt, throws. Only the first character of the
            // root is passed on, so D:\data\f.txt checks drive D.
            var pathRoot = Path.GetPathRoot(path);
            if (string.IsNullOrEmpty(pathRoot))
                throw new Exception("The path doesn't contain root directory.");

            var driveInfo = new DriveInfo(pathRoot[0].ToString());
            return driveInfo.AvailableFreeSpace;
        }

        /// <summary>
        /// Tries up to five times, one second apart. On IOException or UnauthorizedAccessException,
        /// it asks FileLockerUtil which processes hold the file. If it gets a list, it records an
        /// exception naming them, such as [1234]notepad; otherwise it keeps the caught exception.
        /// Returns false with the last error after the fifth failure, which takes about five
        /// seconds because the pause follows every attempt.
        /// </summary>
        private static bool DeleteFileInternal(string filePath, out Exception lastException)
        {
            const int maxAttemptsCount = 5;
            const int timeoutBeforeRepeatSeconds = 1;

            var attemptsCount = 0;
            lastException = null;

            while (attemptsCount < maxAttemptsCount)
            {
                try
                {
                    // Resetting the attributes to Normal lets a read-only file be deleted. For a
                    // missing file, this call throws FileNotFoundException, which is an
                    // IOException, so the full retry cycle runs.
                    File.SetAttributes(filePath, FileAttributes.Normal);
                    File.Delete(filePath);
                    lastException = null;
                    return true;
                }
                catch (IOException e)
                {
                    var lockingProcesses = FileLockerUtil.WhoIsLockingSafe(filePath, out _);
                    lastException = lockingProcesses != null
                        ? new Exception(
                            $"Can't delete the '{filePath}' file. It is locked by the process '{string.Join(", ", lockingProcesses.Select(p => $"[{p.Id}]{p.ProcessName}"))}'")
                        : e;
                }                
                catch (UnauthorizedAccessException e)
                {
                    var lockingProcesses = FileLockerUtil.WhoIsLockingSafe(filePath, out _);
                    lastException = lockingProcesses != null
                        ? new Exception(
                            $"Can't delete the '{filePath}' file. It is locked by the process '{string.Join(", ", lockingProcesses.Select(p => $"[{p.Id}]{p.ProcessName}"))}'")
                        : e;
                }                
                catch (Exception e)
                {
                    lastException = e;
                }

                attemptsCount++;
                System.Threading.Thread.Sleep(timeoutBeforeRepeatSeconds * 1000);
            }

            return false;
        }

        /// <summary>
        /// Deletes every file and then every subdirectory, recursively, carrying on past failures.
        /// After all entries have been tried, the first error found is wrapped in an IOException.
        /// The directory itself is deleted only when nothing failed.
        /// </summary>
        private static void DeleteDirectoryInternal(string directoryPath)
        {
            Exception lastException = null;
            foreach (string filePath in Directory.GetFiles(directoryPath))
            {
                try
                {
                    DeleteFile(filePath);
                }
                catch (Exception e)
                {
                    lastException = lastException ?? e;
                }
            }

            foreach (string directoryInner in Directory.GetDirectories(directoryPath))
            {
                try
                {
                    DeleteDirectoryInternal(directoryInner);
                }
                catch (Exception e)
                {
                    lastException = lastException ?? e;
                }
            }

            if (lastException != null)
                throw new IOException($"Error deleting directory {directoryPath}", lastException);

            Directory.Delete(directoryPath);
        }

        /// <summary>
        /// Creates every missing directory along the path to the file.
        /// </summary>
        /// <param name="filePath">Path to file</param>
        public static void CreateDirectoriesAlongFilePath(string filePath)
        {
            // A bare file name resolves against the current directory through FileInfo, so that
            // directory's chain is still created.
            CreateDirectoriesAlongDirPath(new FileInfo(filePath).Directory);
        }

        private static void CreateDirectoriesAlongDirPath(DirectoryInfo directory)
        {
            // Directories are created from the root down. For C:\A\B, the order is C:\, then C:\A,
            // then C:\A\B. Directories that already exist are skipped.
            GetDirectoriesFromRoot(directory).ToList().ForEach(dir => CreateDirectoryIfNotExist(dir.FullName));
        }

        private static IEnumerable<DirectoryInfo> GetDirectoriesFromRoot(DirectoryInfo directory)
        {
            return GetDirectoriesFromTop(directory).Reverse();
        }

        private static IEnumerable<DirectoryInfo> GetDirectoriesFromTop(DirectoryInfo directory)
        {
            var dirLocal = directory;
            while (dirLocal != null)
            {
                yield return dirLocal;
                dirLocal = dirLocal.Parent;
            }
        }
    }
}
