/*
 * Reads and writes heartbeat timestamps, kept in one file per watchdog at
 * <product>\watchdogs\<name>.watchdog under the common application data folder. Each step returns
 * a Result and the steps are chained with Bind, so the first failure stops the chain and its
 * message becomes the result. Every exception is caught and logged rather than thrown. A beat is
 * the local time in round-trip format, which the reader turns back into a DateTime.
 */
using System;
using System.IO;
using CSharpFunctionalExtensions;
using Serilog;

namespace ZenveVia.Common.Tools
{
    public class WatchdogFileUtils
    {
        public static Result<DateTime> GetLastBeatFromFileWatchdog(string productName, WatchdogName watchdogName)
        {
            // The path comes first, then the file text, then the parsed time; a missing file gives
            // a failure after a warning.
            return GetWatchdogFile(productName, watchdogName)
                .Bind(ReadAllText)
                .Bind(ParseDateTime);
        }

        public static Result WriteBeat(string productName, WatchdogName watchdogName)
        {
            // "O" writes the round-trip format including the local offset, which DateTime.Parse
            // reads back.
            return GetWatchdogFile(productName, watchdogName)
                .Bind(filename => WriteAllText(filename, DateTime.Now.ToString("O")));
        }

        private static Result<string> GetWatchdogFile(string productName, WatchdogName watchdogName)
        {
            return ToProgramDataPath(productName, $"watchdogs\\{watchdogName.Name}.watchdog");
        }

        private static Result<string> ToProgramDataPath(string productName, string self)
        {
            try
            {
                // Backslashes are trimmed so the relative part is not read as rooted, which would
                // make Path.Combine discard the folder and product name.
                return Result.Success(Path.Combine(
                                     Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                     productName,
                                     self.Trim('\\')
                                 ));
            }
            catch (Exception e)
            {
                Log.Error(e, $"Can't build ProgramDataPath for: {self}");
                return Result.Failure<string>(e.Message);
            }
        }

        private static Result<string> ReadAllText(string path)
        {
            try
            {
                return Result.Success(FileUtils.ReadAllText(path));
            }
            catch (DirectoryNotFoundException e)
            {
                // A missing file or folder is logged only as a warning, since the beat may not
                // have been written yet.
                Log.Warning(e, "Watchdog file {file} not found, maybe service hasn't been started yet", path);
                return Result.Failure<string>(e.Message);
            }
            catch (FileNotFoundException e)
            {
                Log.Warning(e, "Watchdog file {file} not found, maybe service hasn't been started yet", path);
                return Result.Failure<string>(e.Message);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while reading watchdog file {file}", path);
                return Result.Failure<string>(e.Message);
            }
        }

        private static Result WriteAllText(string path, string text)
        {
            try
            {
                FileUtils.CreateDirectoriesAlongFilePath(path);
                // No other handle may open the file while it is being written.
                using (var fileStream =
                    new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                using (var writer = new StreamWriter(fileStream))
                    writer.Write(text);

                Log.Debug("Wrote beat {beat} to {path}", text, path);
                return Result.Success();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while writing watchdog beat to file {file}", path);
                return Result.Failure(e.Message);
            }
        }

        private static Result<DateTime> ParseDateTime(string str)
        {
            try
            {
                return Result.Success(DateTime.Parse(str));
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while parsing datetime str {str} from watchdog file", str);
                return Result.Failure<DateTime>(e.Message);
            }
        }
    }
}
